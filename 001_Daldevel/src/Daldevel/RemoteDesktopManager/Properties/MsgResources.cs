namespace Daldevel.RemoteDesktopManager.Properties
{
    public static class MsgResources
    {
        public static string MacAddressCouldNotBeDetected => "The MAC address could not be detected.";
        public static string NullParameter => "The parameter is missing.";
        public static string ScriptContainsUnsafeCode => "The script changes passwords, groups or security, which only an administrator may do.";
    }
}
