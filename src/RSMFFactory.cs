/*
 * Hands out readers, writers, the slicer and the manifest reader, each as a new instance built on
 * a file path or a stream. Writers get a version string and a generator name. When no version is
 * passed, the factory supplies its own assembly's version.
 */
using System;
using System.IO;
using System.Reflection;

namespace Relativity.RSMF
{
    internal class RSMFFactory : IRSMFFactory
    {
        string AssemblyVersionNumber = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public IRSMFReader CreateRSMFReader(string filename)
        {
            return new RSMFReader(filename);
        }

        public IRSMFReader CreateRSMFReader(Stream stream)
        {
            return new RSMFReader(stream);
        }

        public IRSMFSlicer CreateRSMFSlicer(Stream stream)
        {
            return new RSMFSlicer(stream);
        }

        public IRSMFWriter CreateRSMFWriter(string filename, string VerNum = null, string GeneratorName = "Relativity")
        {
            // Only null is replaced by the assembly version; any other string passed in goes to
            // the writer unchanged.
            return new RSMFWriter(filename, VerNum == null ? AssemblyVersionNumber : VerNum, GeneratorName);
        }

        public IRSMFWriter CreateRSMFWriter(Stream stream, string VerNum = null, string GeneratorName = "Relativity")
        {
            return new RSMFWriter(stream, VerNum == null ? AssemblyVersionNumber : VerNum, GeneratorName);
        }

        public IZipWriter CreateZipWriter(String filename)
        {
            return new ZipWriter(filename);
        }

        public IZipWriter CreateZipWriter(Stream stream)
        {
            return new ZipWriter(stream);
        }

        public IZipReader CreateZipReader(String filename)
        {
            return new ZipReader(filename);
        }

        public IZipReader CreateZipReader(Stream stream)
        {
            return new ZipReader(stream);
        }

        public IRSMFManifestReader CreateRSMFManifestReader(Stream stream)
        {
            return new RSMFManifestReader(stream);
        }

        public IRSMFManifestReader CreateRSMFManifestReader(string filename)
        {
            return new RSMFManifestReader(filename);
        }
    }
}
