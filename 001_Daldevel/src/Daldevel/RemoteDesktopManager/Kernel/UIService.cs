using AppKit;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;

namespace Daldevel.RemoteDesktopManager.Kernel
{
    /// <summary>
    /// The application's UI layer: the main window and its dialogs, which are alerts.
    /// </summary>
    public static class UIService
    {
        public static FrmMain FrmMain { get; } = new FrmMain();

        public static void RefreshView(bool fullRefresh)
        {
            FrmMain.RefreshView(fullRefresh);
        }

        public static ITerminalTargetTypeResult SelectTerminalTargetType()
        {
            var alert = new NSAlert { MessageText = UIResources.lblSelectTerminalType };
            var types = (BatchActionDaldevelTerminalConnectionType[])Enum.GetValues(typeof(BatchActionDaldevelTerminalConnectionType));
            foreach (var type in types)
            {
                alert.AddButton(type.ToString());
            }
            alert.AddButton(UIResources.btnCancel);

            var index = (int)(alert.RunModal() - 1000);
            return index < types.Length ? new TerminalTargetTypeResult(false, types[index]) : new TerminalTargetTypeResult(true, default);
        }

        public static string GetBatchActionCustomAppleScript()
        {
            var field = new NSTextField();
            var alert = new NSAlert { MessageText = UIResources.mnuCustomAppleScript, InformativeText = UIResources.lblEnterAppleScript, AccessoryView = field };
            alert.AddButton(UIResources.btnOK);
            alert.AddButton(UIResources.btnCancel);

            return alert.RunModal() == 1000 ? field.StringValue : null;
        }

        public static void ShowWarningMessage(string message)
        {
            var alert = new NSAlert { MessageText = UIResources.lblWarning, InformativeText = message };
            alert.AddButton(UIResources.btnOK);
            alert.RunModal();
        }

        class TerminalTargetTypeResult : ITerminalTargetTypeResult
        {
            public TerminalTargetTypeResult(bool canceled, BatchActionDaldevelTerminalConnectionType targetType)
            {
                Canceled = canceled;
                TargetType = targetType;
            }

            public bool Canceled { get; }

            public BatchActionDaldevelTerminalConnectionType TargetType { get; }
        }
    }
}
