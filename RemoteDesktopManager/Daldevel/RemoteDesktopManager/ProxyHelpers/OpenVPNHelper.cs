using Daldevel.RemoteDesktopManager.Business.AddOn;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.ProxyHelpers;

public static class OpenVPNHelper
{
    /// <summary>
    /// Writes the profile as "&lt;name&gt;.ovpn" into the folder, which is created. Credentials are
    /// not written here in any case: they are typed at the client's prompts.
    /// </summary>
    public static string Export(OpenVPNConfiguration configuration, string directoryPath, bool includeCredentials)
    {
        Directory.CreateDirectory(directoryPath);
        var path = Path.Combine(directoryPath, configuration.Name + ".ovpn");
        File.WriteAllText(path, configuration.ConfigurationData ?? string.Empty);
        return path;
    }

    /// <summary>
    /// Types the credentials into the prompt that has focus, once its timeout has given it time
    /// to appear: the user name and Tab first when there is one, then the password and Enter.
    /// </summary>
    public static void SendCredentials(OpenVPNConfiguration configuration, OpenVPNCredentialsParameters parameters)
    {
        Thread.Sleep(TimeSpan.FromSeconds(parameters.Timeout));
        var keys = string.IsNullOrEmpty(parameters.UserName) ? string.Empty : parameters.UserName + "{TAB}";
        SendKeyManager.Send(keys + parameters.Password + "{ENTER}");
    }
}
