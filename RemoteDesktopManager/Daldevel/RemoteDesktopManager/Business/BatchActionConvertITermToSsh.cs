/*
 * Batch action that turns an ITerm entry into a built-in terminal entry. Setup runs once to ask
 * for the target terminal type and wraps it in the parameter class shared with the PuTTY
 * conversion. Execute then, for each connection, builds terminal settings from the ITerm entry,
 * resets the ITerm block, switches the connection type, saves and refreshes the view.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business;

public class BatchActionConvertITermToSsh : BaseBatchAction
{
    public BatchActionConvertITermToSsh()
    {
        SmallImage = ImageResources.BatchActionConvertPuttyRebexToDaldevelTerminalSmall;
        LargeImage = ImageResources.BatchActionConvertPuttyRebexToDaldevelTerminalLarge;
    }

    public override BatchActionCategory Category => BatchActionCategory.Terminal;

    public override string Name => Properties.UIResources.mnuConvertITermToSsh;

    public override bool CanExecute(Connection connection, BatchActionParameter batchActionParameter)
    {
        // Must have edit right.
        if (!EngineCurrencyManager.EngineOrDefault(connection).Security.CanEdit(connection).Result)
        {
            return false;
        }

        return connection.ConnectionType == ConnectionType.ITerm;
    }

    public override BatchActionResult Execute(Connection connection, BatchActionParameter batchActionParameter)
    {
        var batchActionResult = new BatchActionResult {ConnectionId = connection.ID, Status = BatchActionResultStatus.Unknown};

        // A missing or foreign parameter leaves the connection untouched and returns a result
        // still marked Unknown.
        if (batchActionParameter is not BatchActionConvertPuttyRebexToDaldevelTerminalParameter parameter)
        {
            return batchActionResult;
        }

        // The terminal settings are built from the whole connection before the ITerm block is
        // replaced by an empty one. Swapping these two lines would convert blank settings.
        connection.Terminal = DaldevelTerminalManager.FromITermConnection(connection);
        connection.ITerm = new ITermConnection();

        // For example, SSHShell gives TerminalSSHShell. A value outside the four cases keeps the
        // current type, so the entry stays ITerm.
        connection.ConnectionType = parameter.ConnectionType switch
        {
            BatchActionDaldevelTerminalConnectionType.Auto => ConnectionType.TerminalAuto,
            BatchActionDaldevelTerminalConnectionType.Local => ConnectionType.TerminalLocal,
            BatchActionDaldevelTerminalConnectionType.SSHShell => ConnectionType.TerminalSSHShell,
            BatchActionDaldevelTerminalConnectionType.Telnet => ConnectionType.TerminalTelnet,
            _ => connection.ConnectionType
        };

        SaveConnection(connection);

        batchActionResult.Status = BatchActionResultStatus.Success;

        Kernel.UIService.RefreshView(false);

        return batchActionResult;
    }

    public override BatchActionParameter Setup(Connection[] connections)
    {
        ITerminalTargetTypeResult result = Kernel.UIService.SelectTerminalTargetType();

        // A canceled selection yields null instead of a parameter.
        if (result.Canceled)
        {
            return null;
        }

        return new BatchActionConvertPuttyRebexToDaldevelTerminalParameter { ConnectionType = result.TargetType };
    }

}
