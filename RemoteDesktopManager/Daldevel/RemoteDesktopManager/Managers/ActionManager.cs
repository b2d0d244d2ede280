using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class ActionManager
    {
        public static bool CanViewPassword(Connection connection, bool showMessage)
        {
            var context = EngineCurrencyManager.EngineOrDefault(connection).DataSource.Context;
            return context.IsAdministrator || context.AllowViewPassword;
        }

        public static void OpenConnection(Connection connection, OpenConnectionParameter parameter)
        {
            ConnectionManager.OpenConnection(connection, parameter);
        }

        /// <summary>
        /// Fills in the secrets that a data source sends only on demand. The local data source keeps
        /// them in its entries, so they are there already.
        /// </summary>
        public static void ResolveSensitivesAndPasswords(params Connection[] connections)
        {
        }

        /// <summary>
        /// The value of a secret as it is to be used; values of the local data source are stored as
        /// they are.
        /// </summary>
        public static string ResolveSensitiveOrPassword(string value, bool isSensitive, Connection connection)
        {
            return value;
        }
    }
}
