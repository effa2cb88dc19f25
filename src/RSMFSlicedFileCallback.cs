using System.IO;

namespace Relativity.RSMF
{
    /// <summary>
    /// Called by the slicer with the new RSMF file, rewound to its start.
    /// </summary>
    internal delegate void RSMFSlicedFileCallback(Stream rsmfFile);
}
