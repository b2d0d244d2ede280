using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Data;

public enum OpenVPNConnectProfileType
{
    File,
    Data
}

/// <summary>
/// The OpenVPN Connect add-on's parameters: the profile, from a file or given as text, and the name
/// it is imported under.
/// </summary>
public class OpenVPNConnectConfiguration
{
    public OpenVPNConnectProfileType ProfileType { get; set; }

    public string ProfilePath { get; set; }

    public string ProfileData { get; set; }

    public string ProfileName { get; set; }

    public bool Minimized { get; set; }

    public static OpenVPNConnectConfiguration FromXml(string xml)
    {
        return string.IsNullOrEmpty(xml) ? new OpenVPNConnectConfiguration() : (OpenVPNConnectConfiguration)SerializationManager.LoadObjectFromString(xml, typeof(OpenVPNConnectConfiguration), false, null);
    }

    public string ToXml() => SerializationManager.SaveObjectToString(this);
}
