/*
 * Identifies the add-on to its host through a fixed GUID, a display name and description, the
 * assembly version and an icon name, and declares that it supports credentials.
 * APPLICATION_NAME_V2 is the name looked up first and shown to the user; APPLICATION_NAME is the
 * fallback for the older client.
 */
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Data;
using Daldevel.RemoteDesktopManager.Managers;
using System;

namespace RemoteDesktopManager.AddOn
{
    public partial class CiscoAnyConnectVPNAddOn : BaseVPNAddOnOptional
    {
        public const string ADDON_ID = "{3EA99C7C-6EFF-4e23-AE3A-71B46B838CEC}";

        private const string APPLICATION_NAME = "Cisco AnyConnect Secure Mobility Client";
        private const string APPLICATION_NAME_V2 = "Cisco Secure Client";

        public override string AddOnDescription
        {
            get
            {
                return "Cisco Secure Client AddOn";
            }
        }

        public override Guid AddOnID
        {
            get
            {
                // A new Guid is parsed from ADDON_ID on each read; the Guid constructor accepts
                // the braced form of the string.
                return new Guid(ADDON_ID);
            }
        }

        public override string AddOnVersion
        {
            get
            {
                return this.GetType().Assembly.GetName().Version.ToString();
            }
        }

        public override string Name
        {
            get
            {
                return APPLICATION_NAME_V2;
            }
        }

        public override string SvgName
        {
            get
            {
                return SvgNames.CiscoAnyConnectVPN;
            }
        }

        public override bool SupportCredentials
        {
            get
            {
                return true;
            }
        }
    }
}
