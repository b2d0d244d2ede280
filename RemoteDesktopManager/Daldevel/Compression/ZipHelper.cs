using System.IO.Compression;

namespace Daldevel.Compression
{
    /// <summary>
    /// Reads zip archives; the application hands it its error log and its password prompt.
    /// </summary>
    public static class ZipHelper
    {
        public delegate void LogExceptionHandler(Exception ex);

        public delegate string PromptForPasswordHandler();

        public static event LogExceptionHandler OnLogException;

        public static event PromptForPasswordHandler OnPromptForPassword;

        /// <summary>
        /// The text of the archive's file of that name; null when there is none or the archive
        /// cannot be read, which goes to the log.
        /// </summary>
        public static string GetFileInZipFile(string location, string fileName)
        {
            try
            {
                using var archive = ZipFile.OpenRead(location);
                var entry = archive.Entries.FirstOrDefault(e => e.FullName == fileName);
                if (entry == null)
                {
                    return null;
                }
                using var reader = new StreamReader(entry.Open());
                return reader.ReadToEnd();
            }
            catch (Exception ex) when (ex is IOException or InvalidDataException)
            {
                OnLogException?.Invoke(ex);
                return null;
            }
        }
    }
}
