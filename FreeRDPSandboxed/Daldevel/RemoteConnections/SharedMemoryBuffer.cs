/*
 * Provides memory that two processes share by name. SharedMemoryBuffer creates a file under
 * /dev/shm, maps it, and exposes the mapped address through IMemoryBuffer.Handle, while RDPCursor
 * pairs such a buffer with a long. Dispose unmaps the file and deletes it.
 */
using System.IO.MemoryMappedFiles;

namespace Daldevel.RemoteConnections
{
    public interface IMemoryBuffer : IDisposable
    {
        IntPtr Handle { get; }
    }

    public class RDPCursor
    {
        public IMemoryBuffer buffer;

        public long data;
    }

    /// <summary>
    /// Named shared memory: a file under /dev/shm that another process opens by the same name.
    /// </summary>
    public class SharedMemoryBuffer : IMemoryBuffer
    {
        readonly string path;
        readonly MemoryMappedFile file;
        readonly MemoryMappedViewAccessor view;

        SharedMemoryBuffer(string name, int size)
        {
            path = Path.Combine("/dev/shm", name);
            // FileMode.Create truncates any existing file of that name and sets it to the new
            // size.
            file = MemoryMappedFile.CreateFromFile(path, FileMode.Create, null, size);
            view = file.CreateViewAccessor(0, size);
        }

        public IntPtr Handle => view.SafeMemoryMappedViewHandle.DangerousGetHandle() + (int)view.PointerOffset;

        public static IMemoryBuffer NewInstanceCreate(string name, int size) => new SharedMemoryBuffer(name, size);

        public void Dispose()
        {
            view.Dispose();
            file.Dispose();
            File.Delete(path);
        }
    }
}
