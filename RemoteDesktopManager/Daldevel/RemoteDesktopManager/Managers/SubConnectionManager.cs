/*
 * Sub-connections are allowed unless the data source setting is explicitly False. Default and any
 * other value both return true.
 */
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class SubConnectionManager
    {
        public static bool IsSupported
        {
            get
            {
                switch (ConnectionManager.DataSourceSettings.AllowSubConnection)
                {
                    case DefaultBoolean.Default: return true;
                    case DefaultBoolean.False: return false;
                    default: return true;
                }
            }
        }
    }
}
