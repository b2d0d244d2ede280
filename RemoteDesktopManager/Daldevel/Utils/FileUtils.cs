/*
 * Thin wrappers over System.IO, plus a recursive folder delete whose exclusions and error handling
 * are set by the caller.
 */
namespace Daldevel.Utils
{
    public static class FileUtils
    {
        public static string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }

        public static string Combine(params string[] paths)
        {
            return Path.Combine(paths);
        }

        /// <summary>
        /// Deletes the folder's files and subfolders except the excluded ones; the folder itself goes
        /// too unless keepRoot is set or something excluded stays in it.
        /// </summary>
        public static void DeleteDirectory(string path, bool recursive, bool removeReadOnly, bool ignoreErrors, bool keepRoot, string[] excludedExtensions, string[] excludedFiles, string[] excludedDirectories)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            try
            {
                // Exclusions compare exactly: extensions with their dot, e.g. ".log", and files by
                // the path Directory.GetFiles builds from path. A null exclusion array throws on
                // the first file, which ignoreErrors swallows along with the rest of the work.
                foreach (var file in Directory.GetFiles(path).Where(f => !excludedExtensions.Contains(Path.GetExtension(f)) && !excludedFiles.Contains(f)))
                {
                    if (removeReadOnly)
                    {
                        // Resets the attributes first so that a read-only flag does not block the
                        // deletion.
                        File.SetAttributes(file, FileAttributes.Normal);
                    }
                    File.Delete(file);
                }

                if (recursive)
                {
                    foreach (var directory in Directory.GetDirectories(path).Where(d => !excludedDirectories.Contains(d)))
                    {
                        // Subfolders are walked with keepRoot false, so each is removed once
                        // empty; keepRoot applies only to the top folder.
                        DeleteDirectory(directory, true, removeReadOnly, ignoreErrors, false, excludedExtensions, excludedFiles, excludedDirectories);
                    }
                }

                // A folder still holding excluded items stays: with ".log" excluded, a folder
                // keeping a.log is not deleted.
                if (!keepRoot && !Directory.EnumerateFileSystemEntries(path).Any())
                {
                    Directory.Delete(path);
                }
            }
            catch (Exception) when (ignoreErrors)
            {
            }
        }
    }
}
