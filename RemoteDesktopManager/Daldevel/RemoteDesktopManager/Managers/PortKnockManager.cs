/*
 * Sends port-knock sequences, where each knock is a TCP connect attempt or a one-byte UDP
 * datagram, made in array order. PortKnockInfo uses one protocol for every knock, logs each knock
 * when verbose and sleeps between knocks. KnockInfo gives each port its own protocol and knocks
 * without pausing.
 */
using System.Net.Sockets;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public class PortKnockInfo
    {
        public string Host { get; set; }

        public PortKnock[] Knocks { get; set; }

        /// <summary>
        /// Above 0, each knock is written to the log.
        /// </summary>
        public int VerboseLevel { get; set; }

        /// <summary>
        /// Milliseconds between two knocks.
        /// </summary>
        public int Interval { get; set; }

        public ProtocolType Protocol { get; set; }
    }

    /// <summary>
    /// Knocks on a host's ports in order: a TCP connect or a UDP datagram to each.
    /// </summary>
    public static class PortKnockManager
    {
        /// <summary>
        /// Milliseconds a TCP knock waits for its connect before moving on; disposing the client
        /// ends the attempt.
        /// </summary>
        private const int ConnectTimeout = 500;

        public class KnockInfo
        {
            public KnockInfo(string host, (int Port, ProtocolType Protocol)[] knocks)
            {
                Host = host;
                Knocks = knocks;
            }

            public string Host { get; }

            public (int Port, ProtocolType Protocol)[] Knocks { get; }
        }

        public static void Knock(KnockInfo info)
        {
            foreach (var (port, protocol) in info.Knocks)
            {
                Knock(info.Host, port, protocol);
            }
        }

        public static void Knock(PortKnockInfo info)
        {
            foreach (var knock in info.Knocks)
            {
                if (info.VerboseLevel > 0)
                {
                    LogManager.LogDebug($"Knock {info.Protocol} {info.Host}:{knock.Port}");
                }
                Knock(info.Host, knock.Port, info.Protocol);
                // Also sleeps after the last knock, so 3 knocks at an interval of 200 take at
                // least 600 ms.
                Thread.Sleep(info.Interval);
            }
        }

        private static void Knock(string host, int port, ProtocolType protocol)
        {
            if (protocol == ProtocolType.Udp)
            {
                using var udp = new UdpClient();
                // A single zero byte is sent and no reply is awaited.
                udp.Send(new byte[1], 1, host, port);
                return;
            }

            using var tcp = new TcpClient();
            try
            {
                // A timeout just returns false and is ignored; a refused connection surfaces as an
                // AggregateException.
                tcp.ConnectAsync(host, port).Wait(ConnectTimeout);
            }
            catch (AggregateException)
            {
                // A closed port is part of knocking.
            }
        }
    }
}
