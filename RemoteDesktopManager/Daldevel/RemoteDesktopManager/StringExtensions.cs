namespace Daldevel.RemoteDesktopManager
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text as the inside of an AppleScript string literal; null gives an empty string.
        /// </summary>
        public static string Escape(this string value)
        {
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
