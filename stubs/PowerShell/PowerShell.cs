// Stand-in for System.Management.Automation: no PowerShell engine runs on net48 here. It keeps the
// variables and scripts it is given, runs nothing and reports no errors.
namespace System.Management.Automation
{
    public class ErrorRecord
    {
    }

    public class PSDataStreams
    {
        public List<ErrorRecord> Error { get; } = new List<ErrorRecord>();
    }

    public class SessionStateProxy
    {
        public Dictionary<string, object> Variables { get; } = new Dictionary<string, object>();

        public void SetVariable(string name, object value) => Variables[name] = value;
    }

    public class Runspace
    {
        public SessionStateProxy SessionStateProxy { get; } = new SessionStateProxy();
    }

    public sealed class PowerShell : IDisposable
    {
        public List<string> Scripts { get; } = new List<string>();

        public Runspace Runspace { get; } = new Runspace();

        public PSDataStreams Streams { get; } = new PSDataStreams();

        public static PowerShell Create() => new PowerShell();

        public PowerShell AddScript(string script)
        {
            Scripts.Add(script);
            return this;
        }

        public void Invoke()
        {
        }

        public void Dispose()
        {
        }
    }
}
