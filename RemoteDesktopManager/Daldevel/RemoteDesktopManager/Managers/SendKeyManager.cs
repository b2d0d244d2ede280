using System.Text;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Business;
using Foundation;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Types text into the front application through System Events; {ENTER} and {TAB} are keys.
    /// </summary>
    public static class SendKeyManager
    {
        public static void Send(string keys)
        {
            Send(keys, 0, 0, null, false);
        }

        /// <summary>
        /// Delays are in milliseconds: one after each typed character, the other after each key.
        /// $PASSWORD$ is typed as the entry's password only when allowed.
        /// </summary>
        public static void Send(string keys, int delay, int commandDelay, Connection connection, bool allowPassword)
        {
            if (allowPassword && connection != null)
            {
                keys = keys?.Replace("$PASSWORD$", connection.Password);
            }

            var script = new StringBuilder("tell application \"System Events\"\n");
            foreach (var part in Regex.Split(VariableManager.ExpandVariables(keys, connection) ?? string.Empty, @"(\{ENTER\}|\{TAB\})").Where(p => p.Length > 0))
            {
                if (part == "{ENTER}" || part == "{TAB}")
                {
                    script.AppendLine("\tkey code " + (part == "{ENTER}" ? 36 : 48));
                    AppendDelay(script, commandDelay);
                }
                else
                {
                    foreach (var text in delay > 0 ? part.Select(c => c.ToString()) : [part])
                    {
                        script.AppendLine("\tkeystroke \"" + text.Escape() + "\"");
                        AppendDelay(script, delay);
                    }
                }
            }
            script.AppendLine("end tell");

            new NSAppleScript(script.ToString()).ExecuteAndReturnError(out _);
        }

        private static void AppendDelay(StringBuilder script, int milliseconds)
        {
            if (milliseconds > 0)
            {
                script.AppendLine("\tdelay " + (milliseconds / 1000.0).ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }
    }
}
