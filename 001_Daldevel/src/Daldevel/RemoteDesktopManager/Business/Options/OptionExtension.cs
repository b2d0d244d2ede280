namespace Daldevel.RemoteDesktopManager.Business.Options;

public enum EventMessagePromptMode
{
    Default,
    Mandatory,
    NoPrompt
}

/// <summary>
/// An entry's events that the user approved, by the hash of their settings.
/// </summary>
public class EventHash
{
    public Guid ConnectionGuid { get; set; }

    public string Hash { get; set; }
}

public class OptionExtension
{
    public EventHash[] EventHash { get; set; } = [];
}
