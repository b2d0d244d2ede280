/*
 * Holds the settings that drive the Cisco Secure Client add-on and moves them to and from XML
 * through SerializationManager. FromXml builds an instance from stored text, and ToXml writes the
 * current values back out. The four enums pick how each prompt is answered, and the int properties
 * give window positions and waits. A new instance, or one built from null or empty text, keeps the
 * initial values set on its properties.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Data;

/// <summary>
/// The Cisco Secure Client add-on's parameters: what to fill in and how to answer each prompt.
/// Times are in seconds.
/// </summary>
public class CiscoAnyConnectVPNConfiguration
{
    public enum CiscoAnyConnectConnectAnywayAuthenticationMode
    {
        CredentialsWindow,
        WebBrowser,
        WebBrowserAndCredentialsWindow
    }

    public enum CiscoAnyConnectCertificateSecondPromptMode
    {
        None,
        OnConnect,
        AfterGroupNumber
    }

    public enum CiscoAnyConnectSendPinMode
    {
        WebBrowser,
        CredentialsWindow
    }

    public enum CiscoAnyConnectSecondPasswordMode
    {
        None,
        Pushmode,
        PhoneCall,
        CustomPrompt,
        CustomPromptSMS
    }

    public string Host { get; set; }

    public string Group { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }

    public string Domain { get; set; }

    /// <summary>
    /// The window indexes start at 1 for the host window and at 2 for both the connect-anyway
    /// window and the credentials window.
    /// </summary>
    public int HostWindowIndex { get; set; } = 1;

    public int ConnectAnywayWindowIndex { get; set; } = 2;

    public int CredentialsWindowIndex { get; set; } = 2;

    /// <summary>
    /// The timeout starts at 30 seconds, while every other wait starts at 0.
    /// </summary>
    public int ConnectionTimeout { get; set; } = 30;

    public bool ConnectAnywayConfirmation { get; set; }

    public bool ConnectAnywayBeforeAuthentication { get; set; }

    public CiscoAnyConnectConnectAnywayAuthenticationMode ConnectAnywayAuthenticationMode { get; set; }

    public CiscoAnyConnectConnectAnywayAuthenticationMode ConnectAnywayAuthenticationWindow { get; set; }

    public bool DigitalCertificateAnswer { get; set; }

    public bool DigitalCertificateAnswerYes { get; set; }

    public CiscoAnyConnectCertificateSecondPromptMode CertificateSecondPromptMode { get; set; }

    public bool SpecifyGroupNumber { get; set; }

    public int GroupNumber { get; set; }

    public bool SendPin { get; set; }

    public CiscoAnyConnectSendPinMode SendPinMode { get; set; }

    public string Pin { get; set; }

    public int AfterPinWaitTime { get; set; }

    public CiscoAnyConnectSecondPasswordMode SecondPasswordMode { get; set; }

    public int SecondPasswordDeviceNumber { get; set; }

    /// <summary>
    /// The question that the custom second-password prompt asks.
    /// </summary>
    public string SecondPasswordCustomPrompt { get; set; }

    public int AfterSecondPasswordWaitTime { get; set; }

    public int WaitPriorCredential { get; set; }

    public int WaitDelay { get; set; }

    /// <summary>
    /// Empty parameters give the defaults; parameters that are not this XML give null.
    /// </summary>
    public static CiscoAnyConnectVPNConfiguration FromXml(string xml)
    {
        // Null and empty text both take this branch, so nothing is deserialized and every property
        // keeps its initial value.
        if (string.IsNullOrEmpty(xml))
        {
            return new CiscoAnyConnectVPNConfiguration();
        }

        // This is a reference cast, so a null result from the loader comes back as null instead of
        // throwing.
        return (CiscoAnyConnectVPNConfiguration)SerializationManager.LoadObjectFromString(xml, typeof(CiscoAnyConnectVPNConfiguration), true, null);
    }

    /// <summary>
    /// The text written here is the form that FromXml reads back with the same serializer.
    /// </summary>
    public string ToXml() => SerializationManager.SaveObjectToString(this);
}
