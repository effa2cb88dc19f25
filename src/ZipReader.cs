using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Relativity.RSMF
{
    /// <summary>
    /// Reads a zip archive from a file, or from a caller's stream that is left open.
    /// </summary>
    internal class ZipReader : IZipReader
    {
        private readonly ZipArchive _Archive;

        internal ZipReader(string filename)
        {
            _Archive = ZipFile.OpenRead(filename);
        }

        internal ZipReader(Stream stream)
        {
            _Archive = new ZipArchive(stream, ZipArchiveMode.Read, true);
        }

        public IReadOnlyCollection<ZipArchiveEntry> GetArchiveNodes()
        {
            return _Archive.Entries;
        }

        /// <summary>
        /// The stream is only good while this reader is open.
        /// </summary>
        public Stream GetArchiveNode(string name)
        {
            ZipArchiveEntry entry = _Archive.GetEntry(name);
            if (entry == null)
                throw new RSMFLibraryException(string.Format("No entry named {0} in the zip archive.", name));

            return entry.Open();
        }

        public void Dispose()
        {
            _Archive.Dispose();
        }
    }
}
