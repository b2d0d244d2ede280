/*
 * True when any network connection is available; internet access itself is not checked.
 */
using System.Net.NetworkInformation;

namespace Daldevel
{
    public static class NetworkHelper
    {
        public static bool IsInternetConnected => NetworkInterface.GetIsNetworkAvailable();
    }
}
