using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Relativity.RSMF
{
    /// <summary>
    /// Lists and opens the entries of a zip archive.
    /// </summary>
    internal interface IZipReader : IDisposable
    {
        IReadOnlyCollection<ZipArchiveEntry> GetArchiveNodes();

        Stream GetArchiveNode(string name);
    }
}
