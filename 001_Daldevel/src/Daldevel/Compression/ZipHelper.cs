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
    }
}
