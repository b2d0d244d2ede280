using System.Text;

namespace Daldevel.RemoteDesktopManager.Business;

/// <summary>
/// Builds a command line: values and switches separated by spaces.
/// </summary>
public class ProcessArgumentBuilder
{
    private readonly StringBuilder arguments;

    public ProcessArgumentBuilder(string initial)
    {
        arguments = new StringBuilder(initial);
    }

    public void AddValue(string value)
    {
        Add(value);
    }

    public void AddSwitch(string value)
    {
        Add(value);
    }

    /// <summary>
    /// The value in double quotes, with its own quotes and backslashes escaped.
    /// </summary>
    public static string QuoteString(string value)
    {
        return "\"" + (value ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }

    public override string ToString() => arguments.ToString();

    private void Add(string value)
    {
        if (arguments.Length > 0)
        {
            arguments.Append(' ');
        }
        arguments.Append(value);
    }
}
