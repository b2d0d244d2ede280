namespace Daldevel.RemoteDesktopManager.Controls
{
    /// <summary>
    /// Marks work that keeps the main thread busy. macOS shows its busy cursor by itself while the
    /// main thread works, so there is nothing to set or restore.
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
