using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Business.AddOn;

/// <summary>
/// The Viscosity add-on's parameters: the name of the connection in Viscosity.
/// </summary>
public class ViscosityConfiguration
{
    private static readonly XmlSerializer serializer = new XmlSerializer(typeof(ViscosityConfiguration));

    public string ConnectionName { get; set; }

    public static ViscosityConfiguration FromXml(string xml)
    {
        return string.IsNullOrEmpty(xml) ? new ViscosityConfiguration() : (ViscosityConfiguration)serializer.Deserialize(new StringReader(xml));
    }

    public string ToXml()
    {
        var writer = new StringWriter();
        serializer.Serialize(writer, this);
        return writer.ToString();
    }
}
