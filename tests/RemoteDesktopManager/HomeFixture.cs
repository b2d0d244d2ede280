/*
 * Gives each test its own temporary HOME with options loaded from it, captures console output in a
 * writer the tests search, and feeds console input from strings. Dispose puts HOME and standard
 * output back and deletes the folder.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Tests.RemoteDesktopManager
{
    /// <summary>
    /// HOME points at a folder of its own, with fresh options, and the console answers dialogs.
    /// </summary>
    public abstract class HomeFixture : IDisposable
    {
        readonly string previousHome = Environment.GetEnvironmentVariable("HOME");
        protected readonly string home = Path.Combine(Path.GetTempPath(), "rdm-home-" + Guid.NewGuid());
        protected readonly StringWriter output = new StringWriter();

        protected HomeFixture()
        {
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            // HOME must point at the new folder first, so options are read from the fresh home.
            OptionManager.LoadOptions();
            Console.SetOut(output);
            Answer("");
        }

        protected string DataDirectory => Path.Combine(home, "Library", "Application Support", "Remote Desktop Manager");

        /// <summary>
        /// Each call replaces standard input, so lines a test left unread are dropped.
        /// </summary>
        protected static void Answer(string lines) => Console.SetIn(new StringReader(lines));

        public virtual void Dispose()
        {
            // AutoFlush keeps standard output usable once the captured writer is let go.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
            Environment.SetEnvironmentVariable("HOME", previousHome);
            Directory.Delete(home, true);
        }
    }
}
