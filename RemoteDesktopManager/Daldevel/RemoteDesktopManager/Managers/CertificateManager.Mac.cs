/*
 * Looks up X.509 certificates by thumbprint in a certificate store, caching found ones, and adds
 * helpers built on that lookup: a private-key check, an existence check, key size conversion, PFX
 * export and distinguished-name validation. IsCertificateHasPrivateKey and IsValidateCertificate
 * both go through FindCertificate, so they share its cache.
 */
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class CertificateManager
    {
		/// <summary>
		/// Maps a thumbprint to the X509Certificate2 found for it. Only successful lookups are
		/// stored, and every access is guarded by locking on the table itself.
		/// </summary>
		private static readonly Hashtable certificateCache = new Hashtable();

		public static X509Certificate2 FindCertificate(string thumbprint, StoreName storeName, StoreLocation storeLocation)
		{
            lock (certificateCache)
            {
                // The key is the thumbprint alone, so once a certificate is cached it is returned
                // for any storeName and storeLocation passed later.
                if (certificateCache.ContainsKey(thumbprint))
                    return certificateCache[thumbprint] as X509Certificate2;

                X509Store certStore = new X509Store(storeName, storeLocation);
                certStore.Open(OpenFlags.ReadOnly);
                // validOnly is false, so expired or untrusted certificates still match. Misses are
                // not cached, so a missing certificate reopens the store on every call.
                X509Certificate2Collection certCollection = certStore.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
                certStore.Close();
                if (certCollection.Count > 0)
                {
                    // When several certificates match, only the first is cached and returned.
                    certificateCache[thumbprint] = certCollection[0];
                    return certCollection[0];
                }
                return null;
            }
            
        }

		public static bool IsCertificateHasPrivateKey(string thumbprint)
		{
			if (string.IsNullOrEmpty(thumbprint) || string.IsNullOrEmpty(thumbprint))
				return false;

            // The check always reads the current user's personal (My) store.
            X509Certificate2 certificate = FindCertificate(thumbprint, StoreName.My, StoreLocation.CurrentUser);

            if (certificate != null && certificate.HasPrivateKey)
			    return true;

            return false;
        }

		public static bool IsValidateCertificate(string thumbprint, StoreName storeName, StoreLocation storeLocation)
		{
			if (string.IsNullOrEmpty(thumbprint) || string.IsNullOrEmpty(thumbprint))
				return false;

            if (FindCertificate(thumbprint, storeName, storeLocation) != null)
				return true;

			return false;
		}

		/// <summary>
		/// Any value not listed below, including a number outside the enum, falls through to the
		/// 4096 default.
		/// </summary>
		public static int KeySizeToInt(CertificateKeySize value)
		{
			switch (value)
			{
				case CertificateKeySize._384:
					return 384;
				case CertificateKeySize._512:
					return 512;
				case CertificateKeySize._1024:
					return 1024;
				case CertificateKeySize._2048:
					return 2048;
				case CertificateKeySize._8192:
					return 8192;
				case CertificateKeySize._16384:
					return 16384;
			}

			return 4096;
		}

		public static void SaveToPfx(X509Certificate2 certificate, string fileName, string password)
		{
			if (string.IsNullOrEmpty(fileName) || certificate == null)
				return;

			// An empty password becomes null, so Export is called with no password rather than an
			// empty one.
			if (password == string.Empty)
				password = null;

			// File.Create overwrites any existing file with that name.
			using (FileStream fs = File.Create(fileName))
			{
				var bits = certificate.Export(X509ContentType.Pfx, password);
				fs.Write(bits, 0, bits.Length);
				fs.Close();
			}
		}

        public static bool ValidateDN(string distinguishedName)
        {
            try
            {
                // Only the syntax is checked: the constructor throws on a malformed name. These
                // three exception types are shown to the user and give false. Any other exception
                // propagates to the caller.
                X500DistinguishedName dn = new X500DistinguishedName(distinguishedName);
                return true;
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException || ex is IndexOutOfRangeException)
            {
                UIService.ShowValidationMessage(ex.Message);
            }
            return false;
        }
    }
}
