using Daldevel.RemoteDesktopManager.Managers;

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
    private EventHash[] eventHash = [];

    /// <summary>
    /// The user's approvals are saved as soon as they change.
    /// </summary>
    public EventHash[] EventHash
    {
        get => eventHash;
        set
        {
            eventHash = value;
            OptionManager.SaveExtension(this);
        }
    }
}
