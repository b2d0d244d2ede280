using System.IO.Compression;
using System.Net;
using System.Xml.Linq;

namespace Daldevel.Utils
{
    /// <summary>
    /// Reads xar archives: a big-endian header, a zlib-compressed XML table of contents, then the
    /// heap that holds the files' data.
    /// </summary>
    public static class XarHelper
    {
        /// <summary>
        /// Extracts the first file of that name into a new temporary folder and gives its path;
        /// null when the archive has no such file.
        /// </summary>
        public static string ExtractFileFromXarFile(string xarPath, string fileName, out string temporaryDirectory)
        {
            temporaryDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            using var reader = new BinaryReader(File.OpenRead(xarPath));
            if (new string(reader.ReadChars(4)) != "xar!")
            {
                return null;
            }

            var headerSize = (ushort)IPAddress.NetworkToHostOrder(reader.ReadInt16());
            reader.ReadInt16();
            var tocLength = IPAddress.NetworkToHostOrder(reader.ReadInt64());
            reader.BaseStream.Position = headerSize;
            var toc = XDocument.Parse(new StreamReader(Inflate(reader.ReadBytes((int)tocLength))).ReadToEnd());
            var heapStart = headerSize + tocLength;

            var file = toc.Descendants("file").FirstOrDefault(f => (string)f.Element("name") == fileName);
            var data = file?.Element("data");
            if (data == null)
            {
                return null;
            }

            reader.BaseStream.Position = heapStart + (long)data.Element("offset");
            var bytes = reader.ReadBytes((int)(long)data.Element("length"));
            if ((string)data.Element("encoding")?.Attribute("style") == "application/x-gzip")
            {
                bytes = ReadAll(Inflate(bytes));
            }

            Directory.CreateDirectory(temporaryDirectory);
            var path = Path.Combine(temporaryDirectory, fileName);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// A zlib stream is a two-byte header, raw deflate data and a checksum.
        /// </summary>
        private static Stream Inflate(byte[] zlib)
        {
            return new DeflateStream(new MemoryStream(zlib, 2, zlib.Length - 2), CompressionMode.Decompress);
        }

        private static byte[] ReadAll(Stream stream)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }
    }
}
