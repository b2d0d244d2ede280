using System.Security.Cryptography;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Hashes for telling whether data changed, not for keeping secrets.
    /// </summary>
    public static class UnsafeEncryptionManager
    {
        public static string CreateHash(string value)
        {
            using var md5 = MD5.Create();
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(value))).Replace("-", string.Empty);
        }
    }
}
