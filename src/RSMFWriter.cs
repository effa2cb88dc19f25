using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Relativity.RSMF
{
    /// <summary>
    /// Keeps what it is given in order and writes it out as one RSMF file: a MIME message whose
    /// rsmf.zip part holds rsmf_manifest.json and the attachments.
    /// </summary>
    internal class RSMFWriter : IRSMFWriter
    {
        private const string RSMFVersion = "2.0.0";

        private readonly Stream _Stream;
        private readonly string _Filename;
        private readonly string _Generator;
        private readonly MemoryStream _ZipStream = new MemoryStream();
        private readonly IZipWriter _ZipWriter;
        private readonly List<RSMFParticipant> _Participants = new List<RSMFParticipant>();
        private readonly List<RSMFConversation> _Conversations = new List<RSMFConversation>();
        private readonly List<RSMFEvent> _Events = new List<RSMFEvent>();
        private readonly List<KeyValuePair<string, string>> _HeaderItems = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Creates the file now and closes it when the writer is disposed.
        /// </summary>
        internal RSMFWriter(string filename, string VerNum, string GeneratorName) : this(File.Create(filename), VerNum, GeneratorName)
        {
            _Filename = filename;
        }

        /// <summary>
        /// Writes into the caller's stream and leaves it open.
        /// </summary>
        internal RSMFWriter(Stream stream, string VerNum, string GeneratorName)
        {
            _Stream = stream;
            _Generator = GeneratorName + " " + VerNum;
            _ZipWriter = new RSMFFactory().CreateZipWriter(_ZipStream);
        }

        public void AddParticipant(RSMFParticipant participant)
        {
            _Participants.Add(participant);
        }

        public void AddConversation(RSMFConversation conversation)
        {
            _Conversations.Add(conversation);
        }

        public void AddEvents(List<RSMFEvent> events)
        {
            _Events.AddRange(events);
        }

        /// <summary>
        /// Copies the stream from its current position into rsmf.zip; the stream stays the caller's.
        /// </summary>
        public void AddAttachment(Stream data, string filename, DateTime lastWriteTime)
        {
            _ZipWriter.AddArchiveNode(filename, data, lastWriteTime);
        }

        public void WriteRSMFHeaderItem(string name, string value)
        {
            _HeaderItems.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>
        /// Adds the manifest, closes rsmf.zip and writes the whole message; call it once.
        /// </summary>
        public void CreateRSMFFile()
        {
            if (_Events.Count == 0)
                throw new RSMFEmptyFileException("An RSMF file must contain at least one event.");

            string manifest = "{\"version\":\"" + RSMFVersion + "\""
                + ",\"participants\":[" + string.Join(",", _Participants.Select(p => p.JsonSerialize())) + "]"
                + ",\"conversations\":[" + string.Join(",", _Conversations.Select(c => c.JsonSerialize())) + "]"
                + ",\"events\":[" + string.Join(",", _Events.Select(e => e.JsonSerialize())) + "]}";
            using (MemoryStream manifestStream = new MemoryStream(Encoding.UTF8.GetBytes(manifest)))
                _ZipWriter.AddArchiveNode("rsmf_manifest.json", manifestStream, DateTime.Now);
            _ZipWriter.Dispose();

            // The underscore is not a base64 character, so no line of the zip part can hold the
            // boundary.
            string boundary = "RSMF_" + Guid.NewGuid().ToString("N");
            using (StreamWriter writer = new StreamWriter(_Stream, new UTF8Encoding(false), 4096, true) { NewLine = "\r\n" })
            {
                writer.WriteLine("X-RSMF-Version: " + RSMFVersion);
                writer.WriteLine("X-RSMF-Generator: " + _Generator);
                foreach (KeyValuePair<string, string> item in _HeaderItems)
                    writer.WriteLine(item.Key + ": " + item.Value);
                writer.WriteLine("MIME-Version: 1.0");
                writer.WriteLine("Content-Type: multipart/mixed; boundary=\"" + boundary + "\"");
                writer.WriteLine();
                writer.WriteLine("--" + boundary);
                writer.WriteLine("Content-Type: text/plain");
                writer.WriteLine();
                writer.WriteLine("--" + boundary);
                writer.WriteLine("Content-Type: application/zip");
                writer.WriteLine("Content-Transfer-Encoding: base64");
                writer.WriteLine("Content-Disposition: attachment; filename=\"rsmf.zip\"");
                writer.WriteLine();
                // Lines of 76 characters, the longest the reader takes.
                writer.WriteLine(Convert.ToBase64String(_ZipStream.ToArray(), Base64FormattingOptions.InsertLineBreaks));
                writer.WriteLine("--" + boundary + "--");
            }
        }

        public void Dispose()
        {
            _ZipWriter.Dispose();
            _ZipStream.Dispose();
            // Only close a file stream if we opened the file
            if (_Filename != null)
                _Stream.Close();
        }
    }
}
