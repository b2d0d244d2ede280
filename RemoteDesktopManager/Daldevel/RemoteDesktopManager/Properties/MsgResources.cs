/*
 * Fixed English message texts, each a static property that returns a literal, so every read gives
 * the same string and no culture lookup takes place. Texts containing {0} are format strings that
 * a caller fills with one value, such as an entry name, a port or a count; the others are shown as
 * they are.
 */
namespace Daldevel.RemoteDesktopManager.Properties
{
    public static class MsgResources
    {
        public static string ClipboardNotification => "Clipboard";
        /// <summary>
        /// {0} takes the number of open multi-session entries.
        /// </summary>
        public static string ConfirmOpenMultiSessionsWithExecuteAgainst => "Open the entries through each of the {0} open multi-session entries?";
        public static string EntryContainsCommandLineScriptEventDoYouWantToContinue => "This entry runs a program or a script when it opens or closes. Do you want to continue?";
        public static string ExecutingMacroForX => "Executing the macro for {0}";
        public static string GrantAccessToXInSystemPreferencesSecurityAndPrivacyPrivacyAccessibility => "Grant access to {0} in System Preferences > Security & Privacy > Privacy > Accessibility.";
        public static string MacAddressCouldNotBeDetected => "The MAC address could not be detected.";
        public static string NothingToCopyToTtheClipboard => "There is nothing to copy to the clipboard.";
        public static string NullParameter => "The parameter is missing.";
        public static string PlaylistXContainsMoreThanTenEntriesDoYouWishToContinue => "The play list {0} contains more than ten entries. Do you wish to continue?";
        public static string ScriptContainsUnsafeCode => "The script changes passwords, groups or security, which only an administrator may do.";
        public static string ThisPlayListNameAlreadyExistsOverwriteIt => "A play list of this name exists already. Overwrite it?";
        /// <summary>
        /// {0} takes the port that could not be reached, e.g. 3389 gives "The host is unreachable
        /// on port 3389.".
        /// </summary>
        public static string TheHostIsUnreachableOnPortX => "The host is unreachable on port {0}.";
        /// <summary>
        /// {0} takes the number of days left.
        /// </summary>
        public static string TrialExpireInXDaysTrayNotifier => "Your trial expires in {0} days.";
        public static string TryingToReachHostOnPortX => "Trying to reach the host on port {0}...";
        public static string UnableToExecuteMacroXYouDoNotHaveTheRequiredRights => "Unable to execute the macro {0}: you do not have the required rights.";
        public static string UnableToFindTheExecutable => "Unable to find the executable.";
        /// <summary>
        /// {0} takes the application's name, which lands between "the" and "application".
        /// </summary>
        public static string UnableToFindTheXApplicationMakeSureItSInstalled => "Unable to find the {0} application. Make sure it is installed.";
        public static string UnableToRenameXList => "Unable to rename the list {0}.";
        public static string UnableToSaveXList => "Unable to save the list {0}.";
        /// <summary>
        /// Ends in a space and has no placeholder, so text joined after it follows the space.
        /// </summary>
        public static string UnableToOpenTheUrl => "Unable to open the URL ";
        public static string WaitingForTheVPN => "Waiting for the VPN...";
        public static string WakeOnLANFailedPleaseVerifyYourSettings => "Wake-on-LAN failed; please verify your settings.";
        /// <summary>
        /// {0} takes the count of imported entries, e.g. 5 gives "5 entries imported.".
        /// </summary>
        public static string XEntriesImported => "{0} entries imported.";
        public static string XWouldLikeToControlThisComputerUsingAccessibilityFeatures => "{0} would like to control this computer using accessibility features.";
    }
}
