/*
 * Declares the one place readers, writers, slicers, zip helpers and manifest readers are made; all
 * but the slicer have both a path overload and a stream overload.
 */
using System.IO;

namespace Relativity.RSMF
{
    /// <summary>
    /// Creates the library's readers, writers and slicers.
    /// </summary>
    internal interface IRSMFFactory
    {
        IRSMFReader CreateRSMFReader(string filename);

        IRSMFReader CreateRSMFReader(Stream stream);

        IRSMFSlicer CreateRSMFSlicer(Stream stream);

        IRSMFWriter CreateRSMFWriter(string filename, string VerNum = null, string GeneratorName = "Relativity");

        IRSMFWriter CreateRSMFWriter(Stream stream, string VerNum = null, string GeneratorName = "Relativity");

        IZipWriter CreateZipWriter(string filename);

        IZipWriter CreateZipWriter(Stream stream);

        IZipReader CreateZipReader(string filename);

        IZipReader CreateZipReader(Stream stream);

        /// <summary>
        /// In ReaderTests this overload is given the rsmf_manifest.json entry's stream, while the
        /// path overload below is given a whole RSMF file.
        /// </summary>
        IRSMFManifestReader CreateRSMFManifestReader(Stream stream);

        IRSMFManifestReader CreateRSMFManifestReader(string filename);
    }
}
