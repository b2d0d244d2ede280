/*
 * Replaces the markers $NAME$, $HOST$, $PORT$ and $USERNAME$ with the entry's own values.
 * ApplyVariables hands the entry to Apply, which walks its properties by reflection. Apply passes
 * each string to ExpandVariables and always uses that same entry as the source of values, so
 * nested settings objects get the entry's name and host, not their own.
 */
using System.Reflection;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class VariableManager
    {
        /// <summary>
        /// Replaces the entry's own variables ($NAME$, $HOST$, $PORT$, $USERNAME$) in the text.
        /// </summary>
        public static string ExpandVariables(string text, Connection connection = null)
        {
            // Null or empty text, or no entry, comes back as it was.
            if (string.IsNullOrEmpty(text) || connection == null)
            {
                return text;
            }

            // The replacements are case-sensitive and run in this order. For example, with Host
            // "srv" and HostPort 3389, "$HOST$:$PORT$" gives "srv:3389", while "$host$" stays as
            // it is. A null Name or UserName makes string.Replace remove that marker.
            return text.Replace("$NAME$", connection.Name).Replace("$HOST$", connection.Host)
                .Replace("$PORT$", connection.HostPort.ToString()).Replace("$USERNAME$", connection.UserName);
        }

        /// <summary>
        /// Expands the entry's variables in every text field of the entry and of its settings.
        /// </summary>
        public static Connection ApplyVariables(bool prompt, bool includeSensitive, Connection connection, int depth)
        {
            // The entry is both the object walked and the source of values. It is changed in
            // place, and the same instance comes back.
            Apply(connection, connection);
            return connection;
        }

        private static void Apply(object settings, Connection connection)
        {
            // Only public, writable instance properties without index parameters are visited.
            foreach (var property in settings.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                var value = property.GetValue(settings);
                if (value is string text)
                {
                    property.SetValue(settings, ExpandVariables(text, connection));
                }
                else if (value != null && property.PropertyType.IsClass && property.PropertyType.Namespace == typeof(Connection).Namespace && value is not Connection)
                {
                    // Recursion enters only class-typed values from Connection's namespace that
                    // are not a Connection, so a property holding another entry is not walked.
                    Apply(value, connection);
                }
            }
        }
    }
}
