using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using AppKit;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The application's UI layer: the main window and its dialogs, which are alerts.
    /// </summary>
    public static class UIService
    {
        public static FrmMain FrmMain { get; } = new FrmMain();

        public static void RefreshView(bool fullRefresh)
        {
            FrmMain.RefreshView(fullRefresh);
        }

        public static ITerminalTargetTypeResult SelectTerminalTargetType()
        {
            var alert = new NSAlert { MessageText = UIResources.lblSelectTerminalType };
            var types = (BatchActionDaldevelTerminalConnectionType[])Enum.GetValues(typeof(BatchActionDaldevelTerminalConnectionType));
            foreach (var type in types)
            {
                alert.AddButton(type.ToString());
            }
            alert.AddButton(UIResources.btnCancel);

            var index = (int)(alert.RunModal() - 1000);
            return index < types.Length ? new TerminalTargetTypeResult(false, types[index]) : new TerminalTargetTypeResult(true, default);
        }

        public static string GetBatchActionCustomAppleScript()
        {
            var field = new NSTextField();
            var alert = new NSAlert { MessageText = UIResources.mnuCustomAppleScript, InformativeText = UIResources.lblEnterAppleScript, AccessoryView = field };
            alert.AddButton(UIResources.btnOK);
            alert.AddButton(UIResources.btnCancel);

            return alert.RunModal() == 1000 ? field.StringValue : null;
        }

        public static void Invoke(Action action)
        {
            FrmMain.InvokeOnMainThread(action);
        }

        public static void ShowMessage(string message)
        {
            ShowAlert(message, null, UIResources.btnOK);
        }

        public static void ShowWarningMessage(string message)
        {
            ShowAlert(UIResources.lblWarning, message, UIResources.btnOK);
        }

        public static void ShowValidationMessage(string message)
        {
            ShowAlert(UIResources.lblValidation, message, UIResources.btnOK);
        }

        /// <summary>
        /// Unless told otherwise, the message is written to the log as well.
        /// </summary>
        public static void ShowErrorMessage(string message, bool log = true)
        {
            if (log)
            {
                LogManager.LogError(message);
            }
            ShowAlert(UIResources.lblError, message, UIResources.btnOK);
        }

        public static void ShowMessageWithAction(string message, string informativeText, string actionTitle, EventHandler action)
        {
            if (ShowAlert(message, informativeText, UIResources.btnOK, actionTitle) == 1)
            {
                action(null, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The password typed, or null when canceled.
        /// </summary>
        public static string ShowLoginPassword(string title, Image image)
        {
            var field = new NSTextField();
            var alert = new NSAlert { MessageText = title, InformativeText = UIResources.lblPassword, AccessoryView = field };
            alert.AddButton(UIResources.btnOK);
            alert.AddButton(UIResources.btnCancel);

            return alert.RunModal() == 1000 ? field.StringValue : null;
        }

        public static SslCertificateVerifyResponse ShowUntrustedCertificatePrompt(X509Certificate2 certificate)
        {
            var details = string.Format(UIResources.lblCertificateDetails, certificate.Issuer, certificate.NotAfter, certificate.Thumbprint);
            return (SslCertificateVerifyResponse)ShowAlert(string.Format(UIResources.lblUntrustedCertificate, certificate.Subject), details,
                UIResources.btnAbort, UIResources.btnAcceptOnce, UIResources.btnAcceptPermanently);
        }

        /// <summary>
        /// The index of the button chosen.
        /// </summary>
        private static int ShowAlert(string message, string informativeText, params string[] buttons)
        {
            var alert = new NSAlert { MessageText = message, InformativeText = informativeText };
            foreach (var button in buttons)
            {
                alert.AddButton(button);
            }
            return (int)(alert.RunModal() - 1000);
        }

        class TerminalTargetTypeResult : ITerminalTargetTypeResult
        {
            public TerminalTargetTypeResult(bool canceled, BatchActionDaldevelTerminalConnectionType targetType)
            {
                Canceled = canceled;
                TargetType = targetType;
            }

            public bool Canceled { get; }

            public BatchActionDaldevelTerminalConnectionType TargetType { get; }
        }
    }
}
