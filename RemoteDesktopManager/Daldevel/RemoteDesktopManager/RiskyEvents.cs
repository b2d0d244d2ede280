namespace Daldevel.RemoteDesktopManager
{
    /// <summary>
    /// What a data source does with events that run programs or scripts.
    /// </summary>
    public enum RiskyEvents
    {
        None,
        Allow,
        Prompt,
        DisableAll,
        Global
    }
}
