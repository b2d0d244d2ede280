/*
 * Batch action that looks up the MAC address of each selected entry's host and stores it in the
 * entry's meta information.
 */
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.RemoteDesktopManager.Business;

public class BatchActionDetectMacAddress : BaseBatchAction
{
    public BatchActionDetectMacAddress()
    {
        SmallImage = ImageResources.BatchActionDetectMacAddressesSmall;
        LargeImage = ImageResources.BatchActionDetectMacAddressesLarge;
    }

    public override string Name => Properties.UIResources.mnuDetectMacAddresses;

    public override bool CanExecute(Connection connection, BatchActionParameter batchActionParameter)
    {
        // Must have edit right.
        if (!EngineCurrencyManager.EngineOrDefault(connection).Security.CanEdit(connection).Result)
        {
            return false;
        }

        return true;
    }

    public override BatchActionResult Execute(Connection connection, BatchActionParameter batchActionParameter)
    {
        var batchActionResult = new BatchActionResult { ConnectionId = connection.ID, Status = BatchActionResultStatus.Unknown };

        // The host name is extracted from the connection before the lookup. A null or empty answer
        // counts as failure.
        var metaInfo = PingManager.GetMACAddress(ConnectionManager.ExtractHostName(connection));
        if (!string.IsNullOrEmpty(metaInfo))
        {
            // Only a found address is written and saved. On failure the entry stays unsaved and an
            // Error with a message is returned.
            connection.MetaInformation.MAC = metaInfo;

            SaveConnection(connection);

            batchActionResult.Status = BatchActionResultStatus.Success;
        }
        else
        {
            batchActionResult.Message = Properties.MsgResources.MacAddressCouldNotBeDetected;
            batchActionResult.Status = BatchActionResultStatus.Error;
        }

        // The main view refreshes in both cases.
        Kernel.UIService.FrmMain.RefreshView(false);

        return batchActionResult;
    }
}
