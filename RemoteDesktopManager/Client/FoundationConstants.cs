/*
 * Holds the key names under which AppleScript errors report their message, number and range; each
 * value equals its constant's name.
 */
namespace Client
{
    /// <summary>
    /// Names of Foundation's dictionary keys.
    /// </summary>
    public static class FoundationConstants
    {
        public const string NSAppleScriptErrorBriefMessage = "NSAppleScriptErrorBriefMessage";
        public const string NSAppleScriptErrorMessage = "NSAppleScriptErrorMessage";
        public const string NSAppleScriptErrorNumber = "NSAppleScriptErrorNumber";
        public const string NSAppleScriptErrorRange = "NSAppleScriptErrorRange";
    }
}
