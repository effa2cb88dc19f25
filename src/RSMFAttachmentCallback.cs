using System.IO;

namespace Relativity.RSMF
{
    /// <summary>
    /// Called by the slicer with each attachment it puts into the new RSMF file.
    /// </summary>
    internal delegate void RSMFAttachmentCallback(string filename, Stream attachment);
}
