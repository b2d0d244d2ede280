using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class PolicyManager
    {
        private static Policy policy;

        /// <summary>
        /// The policy file that an administrator puts in the data folder; without one, nothing is
        /// enforced.
        /// </summary>
        public static Policy Policy => policy ??= SerializationManager.LoadObjectFromFile<Policy>(FileManager.PolicyFileName, true) ?? new Policy();
    }
}
