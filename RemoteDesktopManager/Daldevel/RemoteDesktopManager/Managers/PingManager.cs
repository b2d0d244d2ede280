using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PingManager
    {
        /// <summary>
        /// Sends a magic packet for the entry's MAC address to the broadcast address and port of the
        /// options. False when the entry has no valid MAC address.
        /// </summary>
        public static bool WakeUp(Connection connection)
        {
            var mac = (connection.MetaInformation.MAC ?? string.Empty).Replace(":", string.Empty).Replace("-", string.Empty);
            if (mac.Length != 12 || !mac.All(Uri.IsHexDigit))
            {
                return false;
            }

            var macBytes = Enumerable.Range(0, 6).Select(i => Convert.ToByte(mac.Substring(i * 2, 2), 16)).ToArray();
            var packet = Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(macBytes, 16).SelectMany(b => b)).ToArray();
            using var udp = new UdpClient { EnableBroadcast = true };
            udp.Send(packet, packet.Length, OptionManager.Options.WakeOnLanBroadcastAddress, OptionManager.Options.WakeOnLanPort);
            return true;
        }

        /// <summary>
        /// Whether a TCP connection to the port opens within the timeout, in seconds.
        /// </summary>
        public static bool ExecutePortScan(string host, int port, int timeout)
        {
            using var client = new TcpClient();
            try
            {
                return client.ConnectAsync(host, port).Wait(TimeSpan.FromSeconds(timeout)) && client.Connected;
            }
            catch (AggregateException)
            {
                return false;
            }
        }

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
