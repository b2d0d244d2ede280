/*
 * Batch action that converts a PuTTY entry into a built-in terminal entry. Setup asks the user
 * once for the target terminal type. Execute, for each connection, builds terminal settings from
 * the PuTTY block, replaces that block with an empty PuttyConnection, maps the chosen target to a
 * terminal connection type, saves and refreshes the view.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Business;

public class BatchActionConvertPuttyRebexToDaldevelTerminal : BaseBatchAction
{
    public BatchActionConvertPuttyRebexToDaldevelTerminal()
    {
        SmallImage = ImageResources.BatchActionConvertPuttyRebexToDaldevelTerminalSmall;
        LargeImage = ImageResources.BatchActionConvertPuttyRebexToDaldevelTerminalLarge;
    }

    public override BatchActionCategory Category => BatchActionCategory.Terminal;

    public override string Name => Properties.UIResources.mnuConvertPuttyRebexToDaldevelTerminal;

    /// <summary>
    /// Edit rights are checked first, waiting synchronously on the CanEdit task, and only Putty
    /// entries qualify.
    /// </summary>
    public override bool CanExecute(Connection connection, BatchActionParameter batchActionParameter)
    {
        // Must have edit right.
        if (!EngineCurrencyManager.EngineOrDefault(connection).Security.CanEdit(connection).Result)
        {
            return false;
        }

        return connection.ConnectionType == ConnectionType.Putty;
    }

    public override BatchActionResult Execute(Connection connection, BatchActionParameter batchActionParameter)
    {
        var batchActionResult = new BatchActionResult { ConnectionId = connection.ID, Status = BatchActionResultStatus.Unknown };

        // Without the expected parameter nothing is changed and the status stays Unknown.
        if (batchActionParameter is not BatchActionConvertPuttyRebexToDaldevelTerminalParameter parameter)
        {
            return batchActionResult;
        }

        // Reads connection.Putty before it is reset on the next line, so the order of these two
        // lines matters.
        connection.Terminal = DaldevelTerminalManager.FromPuttyConnection(connection.Putty);
        connection.Putty = new PuttyConnection();

        // Auto, Local, SSHShell and Telnet map to their Terminal counterparts. Any other value
        // keeps the Putty type.
        connection.ConnectionType = parameter.ConnectionType switch
        {
            BatchActionDaldevelTerminalConnectionType.Auto => ConnectionType.TerminalAuto,
            BatchActionDaldevelTerminalConnectionType.Local => ConnectionType.TerminalLocal,
            BatchActionDaldevelTerminalConnectionType.SSHShell => ConnectionType.TerminalSSHShell,
            BatchActionDaldevelTerminalConnectionType.Telnet => ConnectionType.TerminalTelnet,
            _ => connection.ConnectionType
        };

        SaveConnection(connection);

        batchActionResult.Status = BatchActionResultStatus.Success;

        Kernel.UIService.RefreshView(false);

        return batchActionResult;
    }

    public override BatchActionParameter Setup(Connection[] connections)
    {
        ITerminalTargetTypeResult result = Kernel.UIService.SelectTerminalTargetType();

        // A canceled selection yields null instead of a parameter.
        if (result.Canceled)
        {
            return null;
        }

        return new BatchActionConvertPuttyRebexToDaldevelTerminalParameter { ConnectionType = result.TargetType };
    }
}
