using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class GroupConnectionTypeManager
    {
        /// <summary>
        /// Makes the entries' groups relative to the deepest folder that holds the whole selection,
        /// so that they can be pasted under another folder.
        /// </summary>
        public static void TrimGroupsFromSelection(Connection[] connections, Connection[] selection)
        {
            var paths = selection.Select(c => (c.Group ?? string.Empty).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries)).ToList();
            var depth = paths.Count == 0 ? 0 : Enumerable.Range(0, paths.Min(p => p.Length)).TakeWhile(i => paths.All(p => p[i] == paths[0][i])).Count();

            foreach (var connection in connections)
            {
                connection.Group = string.Join("\\", (connection.Group ?? string.Empty).Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Skip(depth));
            }
        }
    }
}
