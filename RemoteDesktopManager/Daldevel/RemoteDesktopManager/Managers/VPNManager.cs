using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class VPNManager
    {
        /// <summary>
        /// Waits the milliseconds given for the VPN to come up, with a progress message.
        /// </summary>
        public static void ShowWaitVPN(int milliseconds)
        {
            UIService.ShowWaitProgress(MsgResources.WaitingForTheVPN, () => Thread.Sleep(milliseconds), null);
        }
    }
}
