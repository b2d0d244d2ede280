/*
 * Holds an entry's URL and its equivalent URLs, its browser, the names of its login form fields
 * and its one-time-code settings, along with the kinds of data it carries. Two read-only
 * properties are worked out from stored ones and marked XmlIgnore, so XmlSerializer writes only
 * the underlying values.
 */
using System.Xml.Serialization;
using Daldevel.RemoteDesktopManager.Business.DataEntries;

namespace Daldevel.RemoteDesktopManager.Business;

public enum DataEntryConnectionType
{
    Default,
    Web
}

/// <summary>
/// The settings of a credential entry; its type infos tell which kinds of data it holds.
/// </summary>
public class DataEntryConnection
{
    /// <summary>
    /// Starts empty, so a new instance reports no type until infos are added; the list may hold
    /// several infos of the same kind.
    /// </summary>
    public List<DataEntryConnectionTypeInfo> ConnectionTypeInfos { get; set; } = [];

    public string Url { get; set; }

    public List<EquivalentUrlItem> EquivalentUrlItemsList { get; set; } = [];

    public WebBrowserApplication WebBrowserApplication { get; set; }

    /// <summary>
    /// An alias of WebBrowserApplication; XmlIgnore keeps the same value from being written twice.
    /// </summary>
    [XmlIgnore]
    public WebBrowserApplication BrowserApplication => WebBrowserApplication;

    public string CredentialConnectionID { get; set; }

    public string CredentialConnectionGroup { get; set; }

    public string CredentialDynamicDescription { get; set; }

    public string CredentialDynamicValue { get; set; }

    public string PrivateVaultSearchString { get; set; }

    public string WebUserName { get; set; }

    public string WebDomain { get; set; }

    public string WebPassword { get; set; }

    public bool PrivateSessionMode { get; set; }

    public bool WebClearCache { get; set; }

    public string WebFormIdHtmlElementName { get; set; }

    public string WebUsernameHtmlElementName { get; set; }

    public string WebDomainHtmlElementName { get; set; }

    public string WebPasswordHtmlElementName { get; set; }

    public string WebOTPHtmlElementName { get; set; }

    public string WebSubmitHtmlElementName { get; set; }

    public WebBrowserExtensionMode WebBrowserExtensionMode { get; set; }

    /// <summary>
    /// True for every mode except Disabled, so Highlight gives true; it is not serialized because
    /// the mode alone decides it.
    /// </summary>
    [XmlIgnore]
    public bool WebEnableWebBrowserExtension => WebBrowserExtensionMode != WebBrowserExtensionMode.Disabled;

    public bool WebUrlUseRegularExpression { get; set; }

    public BrowserExtensionLinkerCompareType BrowserExtensionLinkerCompareTypeWeb { get; set; }

    public string WebOTPAccount { get; set; }

    public string WebOTPApplication { get; set; }

    public string WebOTPKey { get; set; }

    public int WebOTPTimeStep { get; set; }

    public int WebOTPCodeSize { get; set; }

    public string WebOTPHashAlgorithm { get; set; }

    public string WebOTPCredentialId { get; set; }

    public string WebOTPPrivateVaultSearchString { get; set; }

    /// <summary>
    /// Any stops at the first info of that kind; with an empty list the answer is false for every
    /// type.
    /// </summary>
    public bool HasType(DataEntryConnectionType type)
    {
        return ConnectionTypeInfos.Any(info => info.DataEntryConnectionType == type);
    }
}
