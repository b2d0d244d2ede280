/*
 * Batch action that turns a generic credentials entry of the Web kind back into a web browser
 * entry. CanExecute accepts only such entries the user may edit. Execute switches the type and
 * empties the kind list. It then copies the URL, equivalent URLs, browser choice, credential
 * links, login values, HTML element names, extension mode and OTP settings out of the DataEntry
 * block into the connection and its Web block, and saves. It is the reverse of
 * BatchActionConvertWebBrowserToWeb.
 */
using Daldevel.RemoteDesktopManager.Controls;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business;

public class BatchActionConvertWebToWebBrowser : BaseBatchAction
{
    public BatchActionConvertWebToWebBrowser()
    {
        SmallImage = ImageResources.BatchActionConvertWebToWebBrowserSmall;
        LargeImage = ImageResources.BatchActionConvertWebToWebBrowserLarge;
    }

    public override BatchActionCategory Category => BatchActionCategory.Web;

    public override string Name => Properties.UIResources.mnuConvertWebToWebBrowser;

    public override bool CanExecute(Connection connection, BatchActionParameter batchActionParameter)
    {
        // Must have edit right.
        if (connection == null || !EngineCurrencyManager.EngineOrDefault(connection).Security.CanEdit(connection).Result)
        {
            return false;
        }

        // Both tests are needed, since a generic credentials entry of another kind must be
        // refused.
        return connection.ConnectionType == ConnectionType.GenericCredentials && connection.DataEntry.HasType(DataEntryConnectionType.Web);
    }

    public override BatchActionResult Execute(Connection connection, BatchActionParameter batchActionParameter)
    {
        var batchActionResult = new BatchActionResult { ConnectionId = connection.ID, Status = BatchActionResultStatus.Unknown };

        using (new WaitCursor())
        {
            connection.ConnectionType = ConnectionType.WebBrowser;
            // Emptying the kind list drops the Web marker, so this action's CanExecute no longer
            // accepts the entry. BatchActionConvertWebBrowserToWeb, which tests for the WebBrowser
            // type set above, does.
            connection.DataEntry.ConnectionTypeInfos = [];
            connection.WebBrowserUrl = connection.DataEntry.Url;
            // Equivalent URLs are copied into new items holding the same compare type and URL.
            // They are appended to the Web list, and any items already there are kept.
            foreach (EquivalentUrlItem item in connection.DataEntry.EquivalentUrlItemsList)
            {
                connection.Web.EquivalentUrlItemsList.Add(new EquivalentUrlItem { CompareType = item.CompareType, Url = item.Url });
            }

            // The sub type takes the string form of DataEntry.BrowserApplication; the forward
            // conversion empties it again.
            connection.ConnectionSubType = connection.DataEntry.BrowserApplication.ToString();
            connection.WebBrowserApplication = connection.DataEntry.WebBrowserApplication;
            connection.CredentialConnectionID = connection.DataEntry.CredentialConnectionID;
            connection.CredentialConnectionGroup = connection.DataEntry.CredentialConnectionGroup;
            connection.CredentialDynamicDescription = connection.DataEntry.CredentialDynamicDescription;
            connection.CredentialDynamicValue = connection.DataEntry.CredentialDynamicValue;
            connection.CredentialPrivateVaultSearchString = connection.DataEntry.PrivateVaultSearchString;
            connection.Web.UserName = connection.DataEntry.WebUserName;
            connection.Web.Domain = connection.DataEntry.WebDomain;
            connection.Web.Password = connection.DataEntry.WebPassword;
            connection.Web.PrivateSessionMode = connection.DataEntry.PrivateSessionMode;
            connection.Web.ClearCache = connection.DataEntry.WebClearCache;
            connection.Web.FormId = connection.DataEntry.WebFormIdHtmlElementName;
            connection.Web.UserNameControlId = connection.DataEntry.WebUsernameHtmlElementName;
            connection.Web.DomainControlId = connection.DataEntry.WebDomainHtmlElementName;
            connection.Web.PasswordControlId = connection.DataEntry.WebPasswordHtmlElementName;
            connection.Web.OTPControlId = connection.DataEntry.WebOTPHtmlElementName;
            connection.Web.SubmitControlId = connection.DataEntry.WebSubmitHtmlElementName;
            // The stored mode is kept only when WebEnableWebBrowserExtension is true. Otherwise it
            // becomes Disabled, so a mode saved with the flag off is not carried over.
            connection.Web.WebBrowserExtensionMode = connection.DataEntry.WebEnableWebBrowserExtension
                ? connection.DataEntry.WebBrowserExtensionMode
                : WebBrowserExtensionMode.Disabled;
            connection.Web.UseRegularExpression = connection.DataEntry.WebUrlUseRegularExpression;
            connection.Web.BrowserExtensionLinkerCompareType = connection.DataEntry.BrowserExtensionLinkerCompareTypeWeb;
            connection.Web.OTPAccount = connection.DataEntry.WebOTPAccount;
            connection.Web.OTPApplication = connection.DataEntry.WebOTPApplication;
            connection.Web.OTPKey = connection.DataEntry.WebOTPKey;
            connection.Web.OTPTimeStep = connection.DataEntry.WebOTPTimeStep;
            connection.Web.OTPCodeSize = connection.DataEntry.WebOTPCodeSize;
            connection.Web.OTPHashAlgorithm = connection.DataEntry.WebOTPHashAlgorithm;
            connection.Web.OTPCredentialId = connection.DataEntry.WebOTPCredentialId;
            connection.Web.OTPPrivateVaultSearchString = connection.DataEntry.WebOTPPrivateVaultSearchString;

            // Success is recorded only once SaveConnection has returned. This action does not
            // refresh the view.
            SaveConnection(connection);

            batchActionResult.Status = BatchActionResultStatus.Success;
        }

        return batchActionResult;
    }
}
