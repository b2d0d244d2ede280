/*
 * Fixed English captions for buttons, labels and menu items, each a static property returning a
 * literal. Texts containing {0}, {1} or {2} are format strings for string.Format; the rest are
 * used as they are.
 */
namespace Daldevel.RemoteDesktopManager.Properties
{
    public static class UIResources
    {
        public static string btnAbort => "Abort";
        public static string btnAcceptOnce => "Accept Once";
        public static string btnAcceptPermanently => "Accept Permanently";
        /// <summary>
        /// btnCancel and lblCancel give the same text but are separate properties, so either can
        /// change without the other.
        /// </summary>
        public static string btnCancel => "Cancel";
        public static string btnNo => "No";
        public static string btnOK => "OK";
        public static string btnYes => "Yes";
        public static string butBuy => "Buy";
        public static string butContinue => "Continue";
        public static string butContinueAndRemember => "Continue and Remember";
        public static string butOpenSystemPreferences => "Open System Preferences";
        /// <summary>
        /// Takes three values in order, issuer, expiry and thumbprint, and puts each on its own
        /// line through the \n breaks.
        /// </summary>
        public static string lblCertificateDetails => "Issuer: {0}\nExpires: {1}\nThumbprint: {2}";
        public static string lblCancel => "Cancel";
        public static string lblError => "Error";
        public static string lblEnterAppleScript => "Enter the AppleScript to run on each entry. The entry is in _connection.";
        public static string lblLaunching => "Launching";
        /// <summary>
        /// Unit text, e.g. the {1} of lblMemoryUsageValue.
        /// </summary>
        public static string lblMB => "MB";
        public static string lblName => "Name";
        /// <summary>
        /// {0} takes the amount and {1} the unit; for example, 512 with lblMB gives "512 MB".
        /// </summary>
        public static string lblMemoryUsageValue => "{0} {1}";
        public static string lblPassCode => "Pass code";
        public static string lblPassword => "Password";
        /// <summary>
        /// {0} follows "Password of" and {1} comes after the colon, e.g. "Password of srv: x".
        /// </summary>
        public static string lblPasswordOfX => "Password of {0}: {1}";
        public static string lblPlayList => "Play List";
        public static string lblReopenLastSessions => "Reopen the sessions of the last run?";
        /// <summary>
        /// Holds only the placeholder, so the result is the value as it was formatted.
        /// </summary>
        public static string lblRunningSinceValue => "{0}";
        public static string lblSecondPassword => "Second password";
        public static string lblSelectTerminalType => "Select the terminal type";
        public static string lblTwoFactor => "Two-Factor Authentication";
        public static string lblTwoFactorCode => "Enter the code";
        public static string lblTwoFactorSecret => "The authenticator's secret, or the Duo user name";
        public static string lblUntrustedCertificate => "The certificate of {0} is not trusted.";
        public static string lblValidation => "Validation";
        public static string lblVariable => "Value";
        public static string lblWarning => "Warning";
        public static string lblZipPassword => "Enter the password of the archive";
        public static string mnuAutomaticAutofillWeb => "Automatic Web Autofill";
        public static string mnuConvertITermToSsh => "Convert iTerm to Terminal";
        public static string mnuConvertPuttyRebexToDaldevelTerminal => "Convert Putty to Terminal";
        public static string mnuConvertWebBrowserToWeb => "Convert Web Browser to Web";
        public static string mnuConvertWebToWebBrowser => "Convert Web to Web Browser";
        public static string mnuCustomAppleScript => "Custom AppleScript";
        public static string mnuDetectMacAddresses => "Detect MAC Addresses";
    }
}
