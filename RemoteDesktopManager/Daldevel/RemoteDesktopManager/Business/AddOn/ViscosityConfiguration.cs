using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business.AddOn;

/// <summary>
/// The Viscosity add-on's parameters: the name of the connection in Viscosity.
/// </summary>
public class ViscosityConfiguration
{
    public string ConnectionName { get; set; }

    public static ViscosityConfiguration FromXml(string xml)
    {
        return string.IsNullOrEmpty(xml) ? new ViscosityConfiguration() : (ViscosityConfiguration)SerializationManager.LoadObjectFromString(xml, typeof(ViscosityConfiguration), false, null);
    }

    public string ToXml() => SerializationManager.SaveObjectToString(this);
}
