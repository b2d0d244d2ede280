/*
 * Appends one line per message, stamped with the time and a level, to the log file in the data
 * folder; every public method funnels into the same writer, so all messages share one file and
 * format.
 */
namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Writes the application's log file.
    /// </summary>
    public static class LogManager
    {
        public static void LogDebug(object message, bool logPerformance = false, bool logLocalTimeStamp = true)
        {
            Write("DEBUG", message, logLocalTimeStamp);
        }

        public static void LogError(object error)
        {
            Write("ERROR", error);
        }

        public static void LogSilentError(object error, bool report = false)
        {
            Write("ERROR", error);
        }

        public static void LogSilentErrorWithoutErrorHandling(Exception exception)
        {
            Write("ERROR", exception);
        }

        private static void Write(string level, object message, bool localTime = true)
        {
            // Locking on the type object serializes appends from different threads, so lines don't
            // interleave.
            lock (typeof(LogManager))
            {
                // The o format keeps fractions of a second and the time zone offset.
                File.AppendAllText(FileManager.LogFileName, $"{(localTime ? DateTime.Now : DateTime.UtcNow):o} {level} {message}{Environment.NewLine}");
            }
        }
    }
}
