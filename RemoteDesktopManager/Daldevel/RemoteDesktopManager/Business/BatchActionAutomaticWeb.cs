/*
 * Batch action that, for web browser entries the user may edit, overwrites the username and
 * password control IDs with fixed bracketed markers. It then saves the entry and refreshes the
 * main view.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business;

public class BatchActionAutomaticWeb : BaseBatchAction
{
    public BatchActionAutomaticWeb()
    {
        SmallImage = ImageResources.BatchActionAutomaticAutofillWebSmall;
        LargeImage = ImageResources.BatchActionAutomaticAutofillWebLarge;
    }

    public override BatchActionCategory Category => BatchActionCategory.Web;

    public override string Name => Properties.UIResources.mnuAutomaticAutofillWeb;

    /// <summary>
    /// Waits synchronously on the CanEdit task. Without edit rights the type is never checked, and
    /// only WebBrowser entries qualify.
    /// </summary>
    public override bool CanExecute(Connection connection, BatchActionParameter batchActionParameter)
    {
        // Must have edit right.
        if (!EngineCurrencyManager.EngineOrDefault(connection).Security.CanEdit(connection).Result)
        {
            return false;
        }

        return connection.ConnectionType == ConnectionType.WebBrowser;
    }

    public override BatchActionResult Execute(Connection connection, BatchActionParameter batchActionParameter)
    {
        var batchActionResult = new BatchActionResult { ConnectionId = connection.ID, Status = BatchActionResultStatus.Unknown };

        // Any control IDs set before are replaced, not merged.
        connection.Web.UserNameControlId = "[UserName]";
        connection.Web.PasswordControlId = "[Password]";

        SaveConnection(connection);

        batchActionResult.Status = BatchActionResultStatus.Success;

        Kernel.UIService.FrmMain.RefreshView(false);

        return batchActionResult;
    }
}
