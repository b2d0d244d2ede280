using System.Drawing;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business;

public enum BatchActionCategory
{
    General,
    Web,
    Terminal
}

public enum BatchActionResultStatus
{
    Unknown,
    Success,
    Error
}

public class BatchActionParameter
{
}

public class BatchActionResult
{
    public Guid ConnectionId { get; set; }

    public BatchActionResultStatus Status { get; set; }

    public string Message { get; set; }
}

/// <summary>
/// An action run over the selected entries: Setup once for the batch, then CanExecute and Execute
/// for each entry.
/// </summary>
public abstract class BaseBatchAction
{
    public Image SmallImage { get; protected set; }

    public Image LargeImage { get; protected set; }

    public virtual BatchActionCategory Category => BatchActionCategory.General;

    public abstract string Name { get; }

    public abstract bool CanExecute(Connection connection, BatchActionParameter batchActionParameter);

    public abstract BatchActionResult Execute(Connection connection, BatchActionParameter batchActionParameter);

    /// <summary>
    /// Actions that ask nothing still run, with a plain parameter; null cancels the batch.
    /// </summary>
    public virtual BatchActionParameter Setup(Connection[] connections)
    {
        return new BatchActionParameter();
    }

    protected void SaveConnection(Connection connection)
    {
        EngineCurrencyManager.EngineOrDefault(connection).SaveConnection(connection);
    }
}
