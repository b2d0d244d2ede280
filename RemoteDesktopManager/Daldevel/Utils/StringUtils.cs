/*
 * Maps null to an empty string; any other string comes back unchanged.
 */
namespace Daldevel.Utils
{
    public static class StringUtils
    {
        public static string NullToEmpty(string value)
        {
            return value ?? string.Empty;
        }
    }
}
