using Daldevel.RemoteDesktopManager.Business.Options;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business;

public enum MacUITheme
{
    System,
    Light,
    Dark
}

public enum ViewMode
{
    Connections,
    Favorites,
    Opened
}

public enum DebugLevel
{
    None,
    Errors,
    Debug
}

public enum DefaultBoolean
{
    Default,
    True,
    False
}

/// <summary>
/// The application's options, kept in the options file.
/// </summary>
public class ApplicationOptions
{
    public MacUITheme Theme { get; set; }

    public DebugLevel DebugLevel { get; set; }

    public bool IgnoreApplicationCertificateErrors { get; set; }

    public bool CheckForServerCertificateRevocation { get; set; } = true;

    public bool NoInternetConnection { get; set; }

    public bool AllowMultiInstance { get; set; }

    public ClipboardCopyMethod ClipboardCopy { get; set; }

    /// <summary>
    /// Seconds before a secure copy is cleared from the pasteboard.
    /// </summary>
    public int ClearClipboardDelay { get; set; } = 30;

    /// <summary>
    /// Seconds before the values of a paste-once copy are cleared.
    /// </summary>
    public int ClipboardSecureCopyDelay { get; set; } = 30;

    public bool HideApplicationOnCopy { get; set; }

    public bool DisableAllEvents { get; set; }

    public bool DisableExecuteTypingMacroBalloon { get; set; }

    public EventMessagePromptMode BeforeConnectionEventMessagePromptMode { get; set; }

    /// <summary>
    /// Where wake-on-LAN packets go.
    /// </summary>
    public string WakeOnLanBroadcastAddress { get; set; } = "255.255.255.255";

    public int WakeOnLanPort { get; set; } = 9;

    public OptionExtension Extension { get; set; } = new OptionExtension();

    /// <summary>
    /// The play list opened at start; PlayListManager.NoDefaultPlayListID opens none.
    /// </summary>
    public string DefaultPlayList { get; set; }

    public bool PlayListConfirmationAtStartup { get; set; }

    public bool PlayListDisableCountWarningOnOpen { get; set; }

    /// <summary>
    /// The product page that lists the browser extensions' versions.
    /// </summary>
    public string ProductInfoUrl { get; set; } = "https://www.vendor.example/productInfo.htm";

    public ConnectionCopyParameters CopyOptionParameters { get; set; } = new ConnectionCopyParameters();

    public OptionManager.IsDevelopmentComputerOverrideValue IsDevelopmentComputerOverride { get; set; }

    /// <summary>
    /// The day of the first start, from which the trial counts down.
    /// </summary>
    public DateTime TrialStartDate { get; set; } = DateTime.Today;

    public bool IsDebugLevel(DebugLevel level)
    {
        return DebugLevel >= level;
    }
}

/// <summary>
/// The options that are kept apart from the others: the certificates that the user trusts.
/// </summary>
public class SensitiveOptions
{
    public List<string> ApplicationKnownCertificates { get; set; } = [];
}

/// <summary>
/// Settings that an administrator enforces over the options.
/// </summary>
public class Policy
{
    public bool IgnoreApplicationCertificateErrors { get; set; }

    /// <summary>
    /// 0 leaves it to the option, 1 forces the revocation check on, 2 forces it off.
    /// </summary>
    public int CheckForServerCertificateRevocation { get; set; }

    public bool ForceDisableAllSessionEvents { get; set; }
}

public class DataSourceSettings
{
    public DefaultBoolean AllowSubConnection { get; set; }

    public DefaultBoolean AutoLockOnClose { get; set; }

    public RiskyEvents RiskyEvents { get; set; }
}

public enum CertificateKeySize
{
    _384,
    _512,
    _1024,
    _2048,
    _4096,
    _8192,
    _16384
}

public enum AutoDisconnectState
{
    None,
    ApplicationClosed
}
