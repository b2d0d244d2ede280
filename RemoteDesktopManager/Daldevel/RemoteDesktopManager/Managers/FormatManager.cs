namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class FormatManager
    {
        public static string FormatTimeSpan(TimeSpan span)
        {
            return span.Days > 0 ? span.Days + "d " + span.ToString(@"hh\:mm\:ss") : span.ToString(@"hh\:mm\:ss");
        }

        /// <summary>
        /// The size in the largest unit that keeps it at one or more, in binary (1024) or decimal
        /// (1000) units, with the exact byte count after it when asked.
        /// </summary>
        public static string FormatByteToString(long bytes, bool showBytes, bool decimalUnits)
        {
            var unit = decimalUnits ? 1000.0 : 1024.0;
            string[] units = ["B", "KB", "MB", "GB", "TB"];
            double value = bytes;
            var index = 0;
            while (value >= unit && index < units.Length - 1)
            {
                value /= unit;
                index++;
            }

            var text = value.ToString("0.##") + " " + units[index];
            return showBytes && index > 0 ? text + " (" + bytes + " B)" : text;
        }
    }
}
