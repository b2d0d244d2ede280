using System.Net.Sockets;
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.Options;

namespace Daldevel.RemoteDesktopManager.Business;

public enum ConnectionEventType
{
    Default,
    OpenApp,
    OpenScript,
    EmbeddedPowerShellScript,
    PromptMessage,
    ExecuteMacro,
    Copy
}

public enum BeforeConnectionPowerOnMode
{
    None,
    WakeOnLan
}

public enum AfterConnectionMacroMode
{
    None,
    Script
}

public class UserCancelConnectionException : Exception
{
}

/// <summary>
/// The comment that the user gave when opening a session.
/// </summary>
public class OpenSessionComment
{
    public string Comment { get; set; }
}

/// <summary>
/// What an entry is to a PowerShell script.
/// </summary>
public interface ISession
{
}

/// <summary>
/// What runs at one point of a session: a program, a script, a message, a macro or a copy.
/// </summary>
public class ConnectionEventInfo
{
    public ConnectionEventType EventType { get; set; }

    public string CommandLine { get; set; }

    public string ScriptFileName { get; set; }

    public string EmbeddedPowerShellScript { get; set; }

    public string PromptMessage { get; set; }

    public string MacroScriptConnectionID { get; set; }

    public string CopyToClipboard { get; set; }

    public bool UseDefaultWorkingDirectory { get; set; }

    public bool WaitForExit { get; set; }

    /// <summary>
    /// Seconds to wait for the program when WaitForExit is set.
    /// </summary>
    public int Timeout { get; set; }

    public bool RunAsAdmin { get; set; }

    public bool Pause { get; set; }

    /// <summary>
    /// Seconds to wait before the program starts.
    /// </summary>
    public int WaitBeforeStart { get; set; }
}

public class PortKnock
{
    public int Port { get; set; }

    public int SortPriority { get; set; }

    public ProtocolType Protocol { get; set; } = ProtocolType.Tcp;

    public ProtocolType ToSocketProtocolType() => Protocol;
}

/// <summary>
/// The events of an entry, at the four points of its session.
/// </summary>
public class ConnectionEvents
{
    public ConnectionEventInfo BeforeConnection { get; set; } = new ConnectionEventInfo();

    public ConnectionEventInfo AfterConnection { get; set; } = new ConnectionEventInfo();

    public ConnectionEventInfo BeforeDisconnection { get; set; } = new ConnectionEventInfo();

    public ConnectionEventInfo AfterDisconnection { get; set; } = new ConnectionEventInfo();

    [XmlIgnore]
    public ConnectionEventType BeforeConnectionEvent => BeforeConnection.EventType;

    [XmlIgnore]
    public ConnectionEventType AfterConnectionEvent => AfterConnection.EventType;

    [XmlIgnore]
    public ConnectionEventType BeforeDisconnectionEvent => BeforeDisconnection.EventType;

    [XmlIgnore]
    public ConnectionEventType AfterDisconnectionEvent => AfterDisconnection.EventType;

    [XmlIgnore]
    public string BeforeConnectionPromptMessage => BeforeConnection.PromptMessage;

    public string BeforeConnectionPassCode { get; set; }

    public bool BeforeConnectionPromptMessageLate { get; set; }

    public EventMessagePromptMode BeforeConnectionMessagePromptMode { get; set; }

    /// <summary>
    /// The variable chosen at the mandatory prompt, for the event run that follows.
    /// </summary>
    [XmlIgnore]
    public (bool IsSet, string Value) BeforeConnectionPromptVariable { get; set; }

    public BeforeConnectionPowerOnMode BeforeConnectionPowerOnMode { get; set; }

    public int BeforeConnectionWOLRetryCount { get; set; }

    /// <summary>
    /// Seconds that each port scan waits for the host.
    /// </summary>
    public int BeforeConnectionWOLPortScanTimeout { get; set; } = 5;

    public PortKnock[] BeforeConnectionPortKnocks { get; set; } = [];

    public int BeforeConnectionPortKnockVerboseLevel { get; set; }

    /// <summary>
    /// Seconds between two knocks.
    /// </summary>
    public int BeforeConnectionPortKnockInterval { get; set; }

    public ProtocolType BeforeConnectionPortKnockProtocol { get; set; } = ProtocolType.Tcp;

    public PortKnock[] AfterDisconnectionPortKnocks { get; set; } = [];

    public bool AfterConnectionTypingMacroEnabled { get; set; }

    public AfterConnectionMacroMode AfterConnectionMode { get; set; }

    public string AfterConnectionTypingMacro { get; set; }

    public string AfterConnectionTypingMacroID { get; set; }

    /// <summary>
    /// Seconds before the macro is typed.
    /// </summary>
    public double AfterConnectionTypingMacroInitialDelay { get; set; }

    /// <summary>
    /// Milliseconds between two keystrokes.
    /// </summary>
    public int AfterConnectionTypingMacroDelayValue { get; set; }

    /// <summary>
    /// Milliseconds after a special key such as {ENTER}.
    /// </summary>
    public int AfterConnectionTypingMacroCommandDelayValue { get; set; }

    public ConnectionEventInfo GetBeforeConnectEvent() => BeforeConnection;

    public ConnectionEventInfo GetAfterConnectEvent() => AfterConnection;

    public ConnectionEventInfo GetBeforeDisconnectEvent() => BeforeDisconnection;

    public ConnectionEventInfo GetAfterDisconnectEvent() => AfterDisconnection;
}

public enum ExecuteMacroScriptMode
{
    Default,
    SpecificAction,
    AllConnectActiveMultiSessionConnections,
    ClipboardAnyWay
}
