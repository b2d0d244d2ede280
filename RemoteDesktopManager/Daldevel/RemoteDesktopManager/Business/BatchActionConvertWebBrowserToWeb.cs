/*
 * Batch action that rewrites a web browser entry as a generic credentials entry of the Web kind.
 * CanExecute limits it to WebBrowser entries the user may edit. Execute changes the type, then
 * copies settings from the connection and its Web block into its DataEntry block, and saves. The
 * copied settings are the URL, equivalent URLs, credential links, login values, HTML element
 * names, extension settings and OTP settings. BatchActionConvertWebToWebBrowser performs the
 * reverse mapping.
 */
using Daldevel.RemoteDesktopManager.Business.DataEntries;
using Daldevel.RemoteDesktopManager.Controls;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business;

public class BatchActionConvertWebBrowserToWeb : BaseBatchAction
{
    public BatchActionConvertWebBrowserToWeb()
    {
        SmallImage = ImageResources.BatchActionConvertWebBrowserToWebSmall;
        LargeImage = ImageResources.BatchActionConvertWebBrowserToWebLarge;
    }

    public override BatchActionCategory Category => BatchActionCategory.Web;

    public override string Name => Properties.UIResources.mnuConvertWebBrowserToWeb;

    public override bool CanExecute(Connection connection, BatchActionParameter batchActionParameter)
    {
        // Must have edit right.
        if (connection == null || !EngineCurrencyManager.EngineOrDefault(connection).Security.CanEdit(connection).Result)
        {
            return false;
        }

        return connection.ConnectionType == ConnectionType.WebBrowser;
    }

    public override BatchActionResult Execute(Connection connection, BatchActionParameter batchActionParameter)
    {
        var batchActionResult = new BatchActionResult { ConnectionId = connection.ID, Status = BatchActionResultStatus.Unknown };

        // The wait cursor is disposed when the block ends, restoring the cursor even if a step
        // throws.
        using (new WaitCursor())
        {
            // The sub type is emptied here; the reverse conversion fills it again from
            // DataEntry.BrowserApplication.
            connection.ConnectionType = ConnectionType.GenericCredentials;
            connection.ConnectionSubType = string.Empty;
#pragma warning disable CS0618 // Type or member is obsolete
            // The kind list becomes exactly one Web entry, which the reverse action's CanExecute
            // tests for with HasType. The obsolete-member warning is suppressed only around this
            // assignment.
            connection.DataEntry.ConnectionTypeInfos = [new DataEntryConnectionTypeInfo(DataEntryConnectionType.Web, string.Empty)];
#pragma warning restore CS0618 // Type or member is obsolete

            connection.DataEntry.Url = connection.WebBrowserUrl;
            // Each equivalent URL is copied as a new item carrying its compare type and URL, so
            // the two lists share no item objects. The copies are appended to whatever the
            // DataEntry list already holds.
            foreach (EquivalentUrlItem item in connection.Web.EquivalentUrlItemsList)
            {
                connection.DataEntry.EquivalentUrlItemsList.Add(new EquivalentUrlItem { CompareType = item.CompareType, Url = item.Url });
            }

            connection.DataEntry.WebBrowserApplication = connection.WebBrowserApplication;
            connection.DataEntry.CredentialConnectionID = connection.CredentialConnectionID;
            connection.DataEntry.CredentialConnectionGroup = connection.CredentialConnectionGroup;
            connection.DataEntry.CredentialDynamicDescription = connection.CredentialDynamicDescription;
            connection.DataEntry.CredentialDynamicValue = connection.CredentialDynamicValue;
            connection.DataEntry.PrivateVaultSearchString = connection.CredentialPrivateVaultSearchString;
            connection.DataEntry.WebUserName = connection.Web.UserName;
            connection.DataEntry.WebDomain = connection.Web.Domain;
            connection.DataEntry.WebPassword = connection.Web.Password;
            connection.DataEntry.PrivateSessionMode = connection.Web.PrivateSessionMode;
            connection.DataEntry.WebClearCache = connection.Web.ClearCache;
            connection.DataEntry.WebFormIdHtmlElementName = connection.Web.FormId;
            connection.DataEntry.WebUsernameHtmlElementName = connection.Web.UserNameControlId;
            connection.DataEntry.WebDomainHtmlElementName = connection.Web.DomainControlId;
            connection.DataEntry.WebPasswordHtmlElementName = connection.Web.PasswordControlId;
            connection.DataEntry.WebOTPHtmlElementName = connection.Web.OTPControlId;
            connection.DataEntry.WebSubmitHtmlElementName = connection.Web.SubmitControlId;
            // When EnableWebBrowserExtension is true the mode becomes Highlight, whatever
            // WebBrowserExtensionMode holds. Otherwise that mode is copied as is.
            connection.DataEntry.WebBrowserExtensionMode =
                connection.Web.EnableWebBrowserExtension ? WebBrowserExtensionMode.Highlight : connection.Web.WebBrowserExtensionMode;
            connection.DataEntry.WebUrlUseRegularExpression = connection.Web.UseRegularExpression;
            connection.DataEntry.BrowserExtensionLinkerCompareTypeWeb = connection.Web.BrowserExtensionLinkerCompareType;
            connection.DataEntry.WebOTPAccount = connection.Web.OTPAccount;
            connection.DataEntry.WebOTPApplication = connection.Web.OTPApplication;
            connection.DataEntry.WebOTPKey = connection.Web.OTPKey;
            connection.DataEntry.WebOTPTimeStep = connection.Web.OTPTimeStep;
            connection.DataEntry.WebOTPCodeSize = connection.Web.OTPCodeSize;
            connection.DataEntry.WebOTPHashAlgorithm = connection.Web.OTPHashAlgorithm;
            connection.DataEntry.WebOTPCredentialId = connection.Web.OTPCredentialId;
            connection.DataEntry.WebOTPPrivateVaultSearchString = connection.Web.OTPPrivateVaultSearchString;
            // Success is set only after SaveConnection returns, still inside the wait cursor
            // block.
            SaveConnection(connection);

            batchActionResult.Status = BatchActionResultStatus.Success;
        }

        return batchActionResult;
    }
}
