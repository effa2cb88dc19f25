using System;
using System.IO;

namespace Relativity.RSMF
{
    /// <summary>
    /// Adds entries to a zip archive; disposing finishes the archive.
    /// </summary>
    internal interface IZipWriter : IDisposable
    {
        void AddArchiveNode(string name, Stream data, DateTime lastWriteTime);
    }
}
