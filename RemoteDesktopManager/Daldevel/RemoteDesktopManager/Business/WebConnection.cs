/*
 * Defines browser choices, extension modes and URL comparison kinds, plus the stored login
 * settings of a browser entry: credentials, ids of the form's fields, extension matching and
 * one-time-code settings. DataEntryConnection holds the same settings under Web-prefixed names;
 * nothing here converts between the two.
 */
namespace Daldevel.RemoteDesktopManager.Business;

public enum WebBrowserApplication
{
    Default,
    Chrome,
    Firefox,
    Opera,
    Safari
}

public enum WebBrowserExtensionMode
{
    Disabled,
    Highlight
}

public enum BrowserExtensionLinkerCompareType
{
    Default,
    Domain,
    Host,
    StartsWith,
    Exact,
    RegularExpression
}

/// <summary>
/// An extra URL with its own comparison kind, listed in EquivalentUrlItemsList.
/// </summary>
public class EquivalentUrlItem
{
    public BrowserExtensionLinkerCompareType CompareType { get; set; }

    public string Url { get; set; }
}

/// <summary>
/// The login settings of a web browser entry.
/// </summary>
public class WebConnection
{
    public string UserName { get; set; }

    public string Domain { get; set; }

    public string Password { get; set; }

    public bool PrivateSessionMode { get; set; }

    public bool ClearCache { get; set; }

    public string FormId { get; set; }

    public string UserNameControlId { get; set; }

    public string DomainControlId { get; set; }

    public string PasswordControlId { get; set; }

    public string OTPControlId { get; set; }

    public string SubmitControlId { get; set; }

    /// <summary>
    /// A stored flag of its own, not worked out from WebBrowserExtensionMode as it is in
    /// DataEntryConnection, so each is set separately.
    /// </summary>
    public bool EnableWebBrowserExtension { get; set; }

    public WebBrowserExtensionMode WebBrowserExtensionMode { get; set; }

    public bool UseRegularExpression { get; set; }

    public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareType { get; set; }

    /// <summary>
    /// Starts empty rather than null, so it can be enumerated at once.
    /// </summary>
    public List<EquivalentUrlItem> EquivalentUrlItemsList { get; set; } = [];

    public string OTPAccount { get; set; }

    public string OTPApplication { get; set; }

    public string OTPKey { get; set; }

    public int OTPTimeStep { get; set; }

    public int OTPCodeSize { get; set; }

    public string OTPHashAlgorithm { get; set; }

    public string OTPCredentialId { get; set; }

    public string OTPPrivateVaultSearchString { get; set; }
}
