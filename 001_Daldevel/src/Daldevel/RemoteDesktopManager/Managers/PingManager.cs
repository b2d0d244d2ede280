using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PingManager
    {
        /// <summary>
        /// The MAC address of the host, from this machine's interfaces or its neighbour table; null
        /// when none is known.
        /// </summary>
        public static string GetMACAddress(string host)
        {
            if (string.IsNullOrEmpty(host))
            {
                return null;
            }

            IPAddress[] addresses;
            try
            {
                addresses = Dns.GetHostAddresses(host);
            }
            catch (Exception)
            {
                return null;
            }

            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.GetIPProperties().UnicastAddresses.Any(unicast => addresses.Contains(unicast.Address)))
                {
                    var bytes = networkInterface.GetPhysicalAddress().GetAddressBytes();
                    return bytes.Any(b => b != 0) ? string.Join(":", bytes.Select(b => b.ToString("x2"))) : null;
                }
            }

            // arp prints "? (10.0.0.1) at aa:bb:cc:dd:ee:ff [ether] on eth0" on macOS and Linux alike.
            var arp = Process.Start(new ProcessStartInfo("arp", "-an") { UseShellExecute = false, RedirectStandardOutput = true });
            var table = arp.StandardOutput.ReadToEnd();
            arp.WaitForExit();
            foreach (var address in addresses)
            {
                var match = Regex.Match(table, @"\(" + Regex.Escape(address.ToString()) + @"\) at ([0-9a-fA-F:]{11,17})");
                if (match.Success)
                {
                    return match.Groups[1].Value;
                }
            }

            return null;
        }
    }
}
