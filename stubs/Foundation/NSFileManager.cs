// Stand-in for Foundation's NSFileManager: a copy of a file or a folder, which fails when the
// destination exists or its folder does not, and the removal of a folder.
namespace Foundation
{
    public class NSFileManager : NSObject
    {
        public static NSFileManager DefaultManager { get; } = new NSFileManager();

        public bool Copy(string srcPath, string dstPath, out NSError error)
        {
            error = null;
            try
            {
                if (File.Exists(dstPath) || Directory.Exists(dstPath) || !Directory.Exists(Path.GetDirectoryName(dstPath)))
                {
                    throw new IOException("Cannot copy " + srcPath + " to " + dstPath);
                }
                CopyEntry(srcPath, dstPath);
                return true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                error = new NSError { LocalizedDescription = ex.Message };
                return false;
            }
        }

        public bool Remove(string path, out NSError error)
        {
            error = null;
            try
            {
                // Only a directory is removed here; Foundation's Remove also deletes a single
                // file, which in this stub fails and returns false with an error.
                Directory.Delete(path, true);
                return true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                error = new NSError { LocalizedDescription = ex.Message };
                return false;
            }
        }

        static void CopyEntry(string source, string destination)
        {
            if (File.Exists(source))
            {
                File.Copy(source, destination);
                return;
            }
            Directory.CreateDirectory(destination);
            foreach (var entry in Directory.GetFileSystemEntries(source))
            {
                CopyEntry(entry, Path.Combine(destination, Path.GetFileName(entry)));
            }
        }
    }
}
