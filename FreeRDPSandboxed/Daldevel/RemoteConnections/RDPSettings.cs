/*
 * Reads a session's connection settings once from the main application's dictionary into read-only
 * properties.
 */
using Foundation;

namespace Daldevel.RemoteConnections
{
    /// <summary>
    /// A session's settings, read once from the dictionary that the main application sends.
    /// </summary>
    public class RDPSettings
    {
        public RDPSettings(NSDictionary settings)
        {
            Hostname = settings["hostname"]?.ToString();
            // A missing key falls back to the default text, such as "3389"; a value present but
            // not a whole number makes int.Parse throw, so construction fails.
            Port = int.Parse(settings["port"]?.ToString() ?? "3389");
            Username = settings["username"]?.ToString();
            Password = settings["password"]?.ToString();
            Domain = settings["domain"]?.ToString();
            Width = int.Parse(settings["width"]?.ToString() ?? "1024");
            Height = int.Parse(settings["height"]?.ToString() ?? "768");
        }

        public string Hostname { get; }

        public int Port { get; }

        public string Username { get; }

        public string Password { get; }

        public string Domain { get; }

        public int Width { get; }

        public int Height { get; }
    }
}
