namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class InstanceManager
    {
        private static FileStream instanceLock;

        public static bool OneInstance { get; set; }

        public static string InstanceName { get; set; }

        /// <summary>
        /// False when another process holds the instance. A named mutex is not shared between
        /// processes under Mono, so a lock on a file in the data folder stands for it.
        /// </summary>
        public static bool CheckInstance()
        {
            if (!OneInstance)
            {
                return true;
            }

            var stream = new FileStream(Path.Combine(FileManager.DataDirectory, InstanceName + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try
            {
                stream.Lock(0, 1);
                instanceLock = stream;
                return true;
            }
            catch (IOException)
            {
                stream.Dispose();
                return false;
            }
        }
    }
}
