/*
 * Declares the calls the main application makes on the helper's RDP session through an
 * NSConnection proxy: settings go in with SetSettings before Connect, then input, clipboard and
 * channel data go out, and Disconnect ends the session.
 */
using Foundation;

namespace Daldevel.RemoteConnections
{
    /// <summary>
    /// The commands that the helper exports to the main application.
    /// </summary>
    public interface IRDPProxy
    {
        bool Connected { get; }

        int Height { get; }

        int Width { get; }

        void AddRedirectedDrive(string name, string path);

        /// <summary>
        /// Returns a code that GetErrorInfoString turns into text; the example host treats any code
        /// other than 0 as a failed connection.
        /// </summary>
        int Connect();

        void Disconnect();

        string GetErrorInfoString(int code);

        void SendClipboard(string text);

        bool SendFocusInEvent(short toggleStates);

        void SendKeyboardInput(int keyFlags, uint scancode);

        void SendMouseInput(int flags, int x, int y);

        bool SendMonitorLayout(uint width, uint height, uint desktopScaleFactor, uint deviceScaleFactor);

        void SendOnVirtualChannel(string channelName, string data);

        bool SendSynchronizeEvent(uint flags);

        void SendUnicodeKeyboardInput(int unicode);

        void SetSettings(NSMutableDictionary settings);

        void SetValue(string value, string name);

        void StartUpdateProcess();
    }
}
