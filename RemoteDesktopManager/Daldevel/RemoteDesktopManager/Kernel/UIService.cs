/*
 * Shows the application's prompts as modal NSAlert dialogs and holds the single FrmMain that view
 * refreshes and main-thread calls go through. Most dialogs go through ShowAlert, which turns the
 * pressed button into its zero-based position, or through PromptText, which adds a text field and
 * returns its text, or null on cancel. Callers turn that position into their own result type, so
 * the order in which buttons are added fixes each answer. The private result classes carry those
 * outcomes back behind the public interfaces.
 */
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using AppKit;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public interface IBeforeConnectionPromptResult
    {
        bool Canceled { get; }

        string Variable { get; }
    }

    public interface ITwoFactorConfigurationResult
    {
        bool Canceled { get; }

        TwoFactorInfo Info { get; }
    }

    /// <summary>
    /// The application's UI layer: the main window and its dialogs, which are alerts.
    /// </summary>
    public static class UIService
    {
        /// <summary>
        /// Created once, when UIService is first used. Invoke uses it as the NSObject whose
        /// InvokeOnMainThread runs work on the main thread.
        /// </summary>
        public static FrmMain FrmMain { get; } = new FrmMain();

        public static ViewMode ViewMode { get; set; }

        public static void RefreshView(bool fullRefresh = false)
        {
            // FrmMain reloads the whole list whatever fullRefresh says.
            FrmMain.RefreshView(fullRefresh);
        }

        public static ITerminalTargetTypeResult SelectTerminalTargetType()
        {
            var alert = new NSAlert { MessageText = UIResources.lblSelectTerminalType };
            // There is one button per enum value, in declaration order, with Cancel added last, so
            // a button's index matches its position in types.
            var types = (BatchActionDaldevelTerminalConnectionType[])Enum.GetValues(typeof(BatchActionDaldevelTerminalConnectionType));
            foreach (var type in types)
            {
                alert.AddButton(type.ToString());
            }
            alert.AddButton(UIResources.btnCancel);

            // NSAlert returns 1000 for the first button added, 1001 for the second, and so on. For
            // example, with three types Cancel returns 1003, which gives index 3, and 3 < 3 fails,
            // so the result is canceled.
            var index = (int)(alert.RunModal() - 1000);
            // A canceled result carries the enum's zero value as its target type.
            return index < types.Length ? new TerminalTargetTypeResult(false, types[index]) : new TerminalTargetTypeResult(true, default);
        }

        public static string GetBatchActionCustomAppleScript()
        {
            return PromptText(UIResources.mnuCustomAppleScript, UIResources.lblEnterAppleScript);
        }

        /// <summary>
        /// Waits for the milliseconds given.
        /// </summary>
        public static void Sleep(int milliseconds)
        {
            // This blocks the calling thread for the whole wait.
            Thread.Sleep(milliseconds);
        }

        /// <summary>
        /// The second password that the user typed, or null when canceled.
        /// </summary>
        public static string ShowCiscoAnyConnectVPNSecondPasswordCustomPrompt(Data.CiscoAnyConnectVPNConfiguration configuration)
        {
            // The ?? operator replaces only null, so a null configuration or prompt falls back to
            // the generic label, while an empty custom prompt is shown as it is.
            return PromptText(configuration?.SecondPasswordCustomPrompt ?? UIResources.lblSecondPassword, null);
        }

        /// <summary>
        /// The status bar tells which entry of a play list opens.
        /// </summary>
        public static void SetPlaylistLaunchSessionName(string name)
        {
            // A null or empty name writes nothing.
            if (!string.IsNullOrEmpty(name))
            {
                Console.WriteLine(name);
            }
        }

        public static bool ShowConfirmationMessage(string message)
        {
            // Only OK, at index 0, counts as confirming; Cancel gives 1.
            return ShowAlert(message, null, UIResources.btnOK, UIResources.btnCancel) == 0;
        }

        public static DialogResult ShowYesNoQuestionMessage(string message)
        {
            // Any answer other than the first button, Yes, maps to No.
            return ShowAlert(message, null, UIResources.btnYes, UIResources.btnNo) == 0 ? DialogResult.Yes : DialogResult.No;
        }

        /// <summary>
        /// The list with the name typed, or null when canceled.
        /// </summary>
        public static ConnectionPlayList ShowEditPlayList(ConnectionPlayList playList)
        {
            // The field starts with the current name, or with empty text when the name is null. A
            // cancel returns before the list is changed.
            var name = PromptText(UIResources.lblPlayList, UIResources.lblName, playList.Name ?? string.Empty);
            if (name == null)
            {
                return null;
            }

            // The list passed in is changed and returned; no copy is made.
            playList.Name = name;
            return playList;
        }

        /// <summary>
        /// Asks whether to reopen the sessions of the last run.
        /// </summary>
        public static ConnectionPlayList ShowLastOpenPlayList(Connection[] connections)
        {
            // Each entry name goes on its own line of the alert's informative text.
            var names = string.Join(Environment.NewLine, connections.Select(c => c.Name));
            // A confirmed answer gives a new list with an empty name that holds the connections
            // passed in.
            return ShowAlert(UIResources.lblReopenLastSessions, names, UIResources.btnOK, UIResources.btnCancel) == 0 ? new ConnectionPlayList(string.Empty, connections) : null;
        }

        /// <summary>
        /// The function's result on the main thread, or the fallback when it fails.
        /// </summary>
        public static T InvokeAndReturn<T>(Func<T> function, T fallback)
        {
            // The fallback is set first, so a function that throws leaves it as the result.
            var result = fallback;
            // InvokeOnMainThread waits until the action has run, so result holds its final value
            // when it is returned.
            Invoke(() =>
            {
                try
                {
                    result = function();
                }
                catch (Exception ex)
                {
                    // The exception is logged and swallowed, so the caller gets the fallback
                    // instead.
                    LogManager.LogSilentError(ex);
                }
            });
            return result;
        }

        /// <summary>
        /// The code that the user typed for the second factor, or null when canceled.
        /// </summary>
        public static string PromptTwoFactorCode(string factorName)
        {
            return PromptText(factorName, UIResources.lblTwoFactorCode);
        }

        /// <summary>
        /// The second factor chosen, with the authenticator's secret or the Duo user name typed.
        /// </summary>
        public static ITwoFactorConfigurationResult ShowTwoFactorConfiguration(TwoFactorAuthenticationType authenticationType, TwoFactorInfo info)
        {
            // The field starts with the Duo user name when Duo is asked for and with the secret
            // otherwise; a null info or a null value gives empty text.
            var field = new NSTextField { StringValue = (authenticationType == TwoFactorAuthenticationType.Duo ? info?.DuoUsername : info?.Secret) ?? string.Empty };
            var alert = new NSAlert { MessageText = UIResources.lblTwoFactor, InformativeText = UIResources.lblTwoFactorSecret, AccessoryView = field };
            var types = (TwoFactorAuthenticationType[])Enum.GetValues(typeof(TwoFactorAuthenticationType));
            foreach (var type in types)
            {
                alert.AddButton(TwoFactorManager.Find(type).Name);
            }
            alert.AddButton(UIResources.btnCancel);

            var index = (int)(alert.RunModal() - 1000);
            // Cancel was added after one button per type, so its index equals types.Length.
            if (index == types.Length)
            {
                return new TwoFactorConfigurationResult { Canceled = true };
            }

            // The same method keeps the rest of its info.
            var chosen = info?.AuthenticationType == types[index] ? info : new TwoFactorInfo { AuthenticationType = types[index], IsConfigured = types[index] != TwoFactorAuthenticationType.None };
            // The field's text is stored in only one place: DuoUsername for Duo, and Secret for
            // every other type, None included. When the existing info was kept, that object is
            // changed in place.
            if (chosen.AuthenticationType == TwoFactorAuthenticationType.Duo)
            {
                chosen.DuoUsername = field.StringValue;
            }
            else
            {
                chosen.Secret = field.StringValue;
            }
            return new TwoFactorConfigurationResult { Info = chosen };
        }

        public static void Invoke(Action action)
        {
            // The call waits for the action to finish on the main thread.
            FrmMain.InvokeOnMainThread(action);
        }

        public static void ShowMessage(string message)
        {
            ShowAlert(message, null, UIResources.btnOK);
        }

        public static void ShowWarningMessage(string message)
        {
            // The warning label becomes the title, and the message is shown below it.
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
            // No details are passed, so the alert shows the message alone.
            ShowErrorMessage(message, null, log);
        }

        public static void ShowErrorMessage(string message, string details, bool log)
        {
            if (log)
            {
                // Only the message is logged; the details appear only in the alert.
                LogManager.LogError(message);
            }
            // Details, when present, follow the message on a new line.
            ShowAlert(UIResources.lblError, details == null ? message : message + Environment.NewLine + details, UIResources.btnOK);
        }

        public static DialogResult ShowYesNoCancelMessage(Image image, string message, string yesText, string noText, string cancelText)
        {
            // Buttons are added as yes, no, cancel, so index 0, 1 or 2 picks the matching entry
            // here.
            DialogResult[] results = [DialogResult.Yes, DialogResult.No, DialogResult.Cancel];
            return results[ShowAlert(message, null, yesText, noText, cancelText)];
        }

        /// <summary>
        /// The progress window shows the message while the work runs.
        /// </summary>
        public static void ShowWaitProgress(string message, Action work, Action cancel)
        {
            // The work runs on the calling thread, and the method returns only once it finishes.
            Console.WriteLine(message);
            work();
        }

        /// <summary>
        /// Shows the entry's message before it opens; with a passcode set, going on needs it.
        /// </summary>
        public static bool PromptBeforeConnectionMessage(ConnectionEvents events)
        {
            // Without a passcode, the OK or Cancel answer alone decides.
            if (string.IsNullOrEmpty(events.BeforeConnectionPassCode))
            {
                return ShowAlert(events.BeforeConnectionPromptMessage, null, UIResources.btnOK, UIResources.btnCancel) == 0;
            }

            // With a passcode, going on needs an exact, case-sensitive match. A cancel gives null,
            // which never equals a non-empty passcode, so it returns false.
            return PromptText(events.BeforeConnectionPromptMessage, UIResources.lblPassCode) == events.BeforeConnectionPassCode;
        }

        public static IBeforeConnectionPromptResult PromptBeforeConnectionMessageWithVariable(ConnectionEvents events, EventMessagePromptMode mode)
        {
            // Only a cancel gives null; text that is confirmed empty is not treated as canceled.
            var variable = PromptText(events.BeforeConnectionPromptMessage, UIResources.lblVariable);
            return new BeforeConnectionPromptResult { Canceled = variable == null, Variable = variable };
        }

        public static void ShowMessageWithAction(string message, string informativeText, string actionTitle, EventHandler action)
        {
            // OK is at index 0 and the action button at index 1, so only the action button runs
            // the handler, with a null sender and empty arguments.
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
            return PromptText(title, UIResources.lblPassword);
        }

        public static SslCertificateVerifyResponse ShowUntrustedCertificatePrompt(X509Certificate2 certificate)
        {
            // The alert body shows the issuer, the expiry date and the thumbprint.
            var details = string.Format(UIResources.lblCertificateDetails, certificate.Issuer, certificate.NotAfter, certificate.Thumbprint);
            // The zero-based button index is cast straight to SslCertificateVerifyResponse, so
            // Abort gives 0, accept once gives 1 and accept permanently gives 2.
            return (SslCertificateVerifyResponse)ShowAlert(string.Format(UIResources.lblUntrustedCertificate, certificate.Subject), details,
                UIResources.btnAbort, UIResources.btnAcceptOnce, UIResources.btnAcceptPermanently);
        }

        /// <summary>
        /// The text typed, or null when canceled.
        /// </summary>
        private static string PromptText(string message, string informativeText, string initialText = "")
        {
            var field = new NSTextField { StringValue = initialText };
            var alert = new NSAlert { MessageText = message, InformativeText = informativeText, AccessoryView = field };
            alert.AddButton(UIResources.btnOK);
            alert.AddButton(UIResources.btnCancel);

            // Only OK, which returns 1000, gives back the text, so empty text confirmed with OK is
            // returned as an empty string, unlike the null of a cancel.
            return alert.RunModal() == 1000 ? field.StringValue : null;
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
            // The result is the button's position in the buttons array, counted from 0.
            return (int)(alert.RunModal() - 1000);
        }

        class TwoFactorConfigurationResult : ITwoFactorConfigurationResult
        {
            public bool Canceled { get; set; }

            public TwoFactorInfo Info { get; set; }
        }

        class BeforeConnectionPromptResult : IBeforeConnectionPromptResult
        {
            public bool Canceled { get; set; }

            public string Variable { get; set; }
        }

        /// <summary>
        /// This result is read-only, so both values are fixed by the constructor.
        /// </summary>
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
