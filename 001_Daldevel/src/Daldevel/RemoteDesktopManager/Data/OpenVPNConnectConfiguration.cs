using System.Xml.Serialization;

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
    private static readonly XmlSerializer serializer = new XmlSerializer(typeof(OpenVPNConnectConfiguration));

    public OpenVPNConnectProfileType ProfileType { get; set; }

    public string ProfilePath { get; set; }

    public string ProfileData { get; set; }

    public string ProfileName { get; set; }

    public bool Minimized { get; set; }

    public static OpenVPNConnectConfiguration FromXml(string xml)
    {
        return string.IsNullOrEmpty(xml) ? new OpenVPNConnectConfiguration() : (OpenVPNConnectConfiguration)serializer.Deserialize(new StringReader(xml));
    }

    public string ToXml()
    {
        var writer = new StringWriter();
        serializer.Serialize(writer, this);
        return writer.ToString();
    }
}
