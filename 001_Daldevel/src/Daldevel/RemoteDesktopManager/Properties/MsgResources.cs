namespace Daldevel.RemoteDesktopManager.Properties
{
    public static class MsgResources
    {
        public static string ClipboardNotification => "Clipboard";
        public static string GrantAccessToXInSystemPreferencesSecurityAndPrivacyPrivacyAccessibility => "Grant access to {0} in System Preferences > Security & Privacy > Privacy > Accessibility.";
        public static string MacAddressCouldNotBeDetected => "The MAC address could not be detected.";
        public static string NothingToCopyToTtheClipboard => "There is nothing to copy to the clipboard.";
        public static string NullParameter => "The parameter is missing.";
        public static string ScriptContainsUnsafeCode => "The script changes passwords, groups or security, which only an administrator may do.";
        public static string TrialExpireInXDaysTrayNotifier => "Your trial expires in {0} days.";
        public static string UnableToOpenTheUrl => "Unable to open the URL ";
        public static string XEntriesImported => "{0} entries imported.";
        public static string XWouldLikeToControlThisComputerUsingAccessibilityFeatures => "{0} would like to control this computer using accessibility features.";
    }
}
