using System;
using System.IO;
using System.IO.Compression;

namespace Relativity.RSMF
{
    /// <summary>
    /// Writes a zip archive to a new file, or into a caller's stream that is left open. Entries are
    /// stored uncompressed, as the rsmf.zip is expected to be.
    /// </summary>
    internal class ZipWriter : IZipWriter
    {
        private readonly ZipArchive _Archive;

        internal ZipWriter(string filename)
        {
            _Archive = new ZipArchive(File.Create(filename), ZipArchiveMode.Create);
        }

        internal ZipWriter(Stream stream)
        {
            _Archive = new ZipArchive(stream, ZipArchiveMode.Create, true);
        }

        public void AddArchiveNode(string name, Stream data, DateTime lastWriteTime)
        {
            ZipArchiveEntry entry = _Archive.CreateEntry(name, CompressionLevel.NoCompression);
            entry.LastWriteTime = lastWriteTime;
            using (Stream entryStream = entry.Open())
                data.CopyTo(entryStream);
        }

        /// <summary>
        /// Writes the archive's central directory; no entry can be added after this.
        /// </summary>
        public void Dispose()
        {
            _Archive.Dispose();
        }
    }
}
