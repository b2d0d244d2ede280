namespace Daldevel.RemoteDesktopManager.Properties
{
    public static class UIResources
    {
        public static string btnCancel => "Cancel";
        public static string btnOK => "OK";
        public static string lblEnterAppleScript => "Enter the AppleScript to run on each entry. The entry is in _connection.";
        public static string lblSelectTerminalType => "Select the terminal type";
        public static string lblWarning => "Warning";
        public static string mnuAutomaticAutofillWeb => "Automatic Web Autofill";
        public static string mnuConvertITermToSsh => "Convert iTerm to Terminal";
        public static string mnuConvertPuttyRebexToDaldevelTerminal => "Convert Putty to Terminal";
        public static string mnuConvertWebBrowserToWeb => "Convert Web Browser to Web";
        public static string mnuConvertWebToWebBrowser => "Convert Web to Web Browser";
        public static string mnuCustomAppleScript => "Custom AppleScript";
        public static string mnuDetectMacAddresses => "Detect MAC Addresses";
    }
}
