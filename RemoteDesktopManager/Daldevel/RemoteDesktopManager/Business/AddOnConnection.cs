/*
 * Holds an add-on entry's host, port, credentials and named extra fields. GetStringField returns
 * the value of the first field with that name, or the default when no field matches or its value
 * is null.
 */
namespace Daldevel.RemoteDesktopManager.Business;

public class AddOnField
{
    public string Name { get; set; }

    public string Value { get; set; }
}

/// <summary>
/// The settings of an entry that an add-on opens.
/// </summary>
public class AddOnConnection
{
    public string Host { get; set; }

    public int Port { get; set; }

    public string UserName { get; set; }

    public string Password { get; set; }

    public List<AddOnField> Fields { get; set; } = [];

    public string GetStringField(string name, string defaultValue)
    {
        return Fields.FirstOrDefault(f => f.Name == name)?.Value ?? defaultValue;
    }
}
