namespace Daldevel.Protocols
{
    public enum SslCertificateVerifyResponse
    {
        Abort,
        OverrideOnce,
        OverridePermanent
    }

    public static class DaldevelProtocols
    {
        /// <summary>
        /// The file of SSL certificates that the user accepted for the protocols.
        /// </summary>
        public static string SslCertificateKnownHostsPath { get; set; }
    }
}
