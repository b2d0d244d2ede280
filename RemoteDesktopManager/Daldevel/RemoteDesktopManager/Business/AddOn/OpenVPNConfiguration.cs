using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.AddOn;

public enum OpenVPNCredentialTypes
{
    None,
    AuthUserPass,
    PrivateKeyPassphrase
}

/// <summary>
/// What to type at one of OpenVPN's credential prompts.
/// </summary>
public class OpenVPNCredentialsParameters
{
    public OpenVPNCredentialTypes Type { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }

    /// <summary>
    /// Seconds to wait for the prompt.
    /// </summary>
    public int Timeout { get; set; }
}

/// <summary>
/// The OpenVPN add-on's parameters: the profile and the credentials, which are kept encrypted.
/// </summary>
public class OpenVPNConfiguration
{
    public string Name { get; set; }

    /// <summary>
    /// The text of the .ovpn profile.
    /// </summary>
    public string ConfigurationData { get; set; }

    public bool HideConnectStatus { get; set; }

    public bool AuthStoreCredentials { get; set; }

    public string AuthUserName { get; set; }

    public string AuthPasswordEncrypted { get; set; }

    public string KeyPasswordEncrypted { get; set; }

    public int SendCredentialsTimeout { get; set; } = 10;

    public static OpenVPNConfiguration FromXml(string xml)
    {
        return string.IsNullOrEmpty(xml) ? new OpenVPNConfiguration() : (OpenVPNConfiguration)SerializationManager.LoadObjectFromString(xml, typeof(OpenVPNConfiguration), false, null);
    }

    public string ToXml() => SerializationManager.SaveObjectToString(this);
}
