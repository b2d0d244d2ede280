using System.Security.Cryptography;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    public static class AddOnService
    {
        /// <summary>
        /// AES with a key made from the add-on ID; the random IV comes first in the Base64 text.
        /// </summary>
        public static string Encrypt(string value, string addOnId)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            using var aes = Create(addOnId);
            aes.GenerateIV();
            var plain = Encoding.UTF8.GetBytes(value);
            var cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
            return Convert.ToBase64String(aes.IV.Concat(cipher).ToArray());
        }

        /// <summary>
        /// Nothing stored decrypts to an empty text.
        /// </summary>
        public static string Decrypt(string value, string addOnId)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            using var aes = Create(addOnId);
            var bytes = Convert.FromBase64String(value);
            aes.IV = bytes.Take(16).ToArray();
            return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(bytes, 16, bytes.Length - 16));
        }

        private static Aes Create(string addOnId)
        {
            var aes = Aes.Create();
            using var sha = SHA256.Create();
            aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(addOnId));
            return aes;
        }
    }
}
