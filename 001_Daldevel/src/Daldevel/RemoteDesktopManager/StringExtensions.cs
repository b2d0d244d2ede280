namespace Daldevel.RemoteDesktopManager
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text as the inside of an AppleScript string literal.
        /// </summary>
        public static string Escape(this string value)
        {
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
