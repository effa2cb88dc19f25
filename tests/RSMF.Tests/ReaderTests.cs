/*
 * Runs the RSMF reader over a hand-built MIME message and over the sample file from Sample.Write.
 * The tests check header unfolding and decoding, part decoding, zip entry listing and the reader's
 * line chunking. They also cover a one-character boundary and reading the manifest three ways.
 * Malformed inputs must raise RSMFLibraryException with a known fragment in its message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Relativity.RSMF.Tests
{
    public class ReaderTests
    {
        /// <summary>
        /// Wraps text as a UTF-8 base64 encoded-word, the form the reader has to decode in headers.
        /// </summary>
        private static string Encoded(string text)
        {
            return "=?utf-8?b?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) + "?=";
        }

        /// <summary>
        /// Mixes forms the reader must accept: folds starting with a space or a tab, an unquoted
        /// boundary with an extra parameter, upper-case "BASE64", a part with no transfer encoding,
        /// and an unquoted filename followed by another parameter.
        /// </summary>
        private static MemoryStream HandWritten()
        {
            return Sample.Mime(
                "X-RSMF-Version: 2.0.0",
                "To: " + Encoded("Zoë <z@x.y>") + ",",
                " " + Encoded("Bob <b@x.y>"),
                "X-RSMF-Participants: " + Encoded("Zoë"),
                "Subject: a folded",
                "\tsubject",
                "Content-Type: multipart/mixed; boundary=XYZ; type=\"text/plain\"",
                "",
                "--XYZ",
                "Content-Type: text/plain",
                "Content-Transfer-Encoding: quoted-printable",
                "",
                "Hello=20world",
                "--XYZ",
                "Content-Type: image/jpg",
                "Content-Transfer-Encoding: BASE64",
                "Content-Disposition: attachment; filename=\"pic.jpg\"",
                "",
                "AQID",
                "--XYZ",
                "Content-Type: text/plain",
                "Content-Disposition: attachment; filename=note.txt; size=10",
                "",
                "plain text",
                "--XYZ--");
        }

        [Fact]
        public void GetHeaders_LowerCasesNamesJoinsFoldsAndDecodesRecipients()
        {
            using (IRSMFReader reader = Sample.Factory.CreateRSMFReader(HandWritten()))
            {
                Dictionary<string, string> headers = reader.GetHeaders();

                // Header names are looked up in lower case.
                Assert.Equal("2.0.0", headers["x-rsmf-version"]);
                // Each fold becomes a space followed by Environment.NewLine, and the continuation
                // line's leading tab or space is dropped.
                Assert.Equal("a folded " + Environment.NewLine + "subject", headers["subject"]);
                // Both encoded words are decoded, and the folded recipient list is joined the same
                // way as the subject.
                Assert.Equal("Zoë <z@x.y>, " + Environment.NewLine + "Bob <b@x.y>", headers["to"]);
                Assert.Equal("Zoë", headers["x-rsmf-participants"]);
            }
        }

        [Fact]
        public void GetAttachment_DecodesBase64AndCopiesOtherPartsAsAscii()
        {
            using (IRSMFReader reader = Sample.Factory.CreateRSMFReader(HandWritten()))
            {
                // Headers are skipped before the parts are listed.
                reader.SkipHeaders();
                List<IAttachmentInformation> parts = reader.GetAttachmentList();

                // The first part has no Content-Disposition, so its filename is null.
                Assert.Equal(new[] { null, "pic.jpg", "note.txt" }, parts.Select(p => p.Filename));
                // image/jpg maps to the image choice.
                Assert.Equal(new[] { RSMFChoices.ContentTypeChoices.text, RSMFChoices.ContentTypeChoices.image, RSMFChoices.ContentTypeChoices.text }, parts.Select(p => p.ContentType));
                // A quoted-printable body comes back as it stands, with "=20" still in it.
                Assert.Equal("Hello=20world", Sample.Text(reader.GetAttachment(parts[0])));
                // "AQID" is base64 for the bytes 1, 2 and 3.
                Assert.Equal(new byte[] { 1, 2, 3 }, ((MemoryStream)reader.GetAttachment(parts[1])).ToArray());
                Assert.Equal("plain text", Sample.Text(reader.GetAttachment(parts[2])));
            }
        }

        [Fact]
        public void GetZipAttachment_ListsAndExtractsTheFilesOfRsmfZip()
        {
            using (IRSMFReader reader = Sample.Factory.CreateRSMFReader(Sample.Write()))
            {
                List<IAttachmentInformation> entries = reader.GetZipAttachmentList();

                // Entries come in the order they were added, with the manifest last, so photo.jpg
                // is at index 2.
                Assert.Equal(new[] { "alice.png", "carol.png", "photo.jpg", "rsmf_manifest.json" }, entries.Select(e => e.Filename));
                // The test expects each sample attachment to hold its own name as its content.
                Assert.Equal("photo.jpg", Sample.Text(reader.GetZipAttachment(entries[2])));
                Assert.StartsWith("{\"version\":\"2.0.0\"", Sample.Text(reader.GetZipAttachment(entries[3])));
            }
        }

        [Fact]
        public void ReadLine_LeavesTheLineEndOutWhereItClosesAChunk()
        {
            // 118 characters and CRLF fill the 120-byte chunk; the next two lines are chunks of
            // their own.
            var stream = new RSMFStream(new MemoryStream(Encoding.ASCII.GetBytes(new string('x', 118) + "\r\ny\r\nz\n")));

            // The CRLF at the very end of the first chunk is still stripped from the line.
            Assert.Equal(new string('x', 118), stream.ReadLine());
            Assert.Equal("y", stream.ReadLine());
            // A final line ending in a bare LF is read too.
            Assert.Equal("z", stream.ReadLine());
            // Null marks the end of the stream.
            Assert.Null(stream.ReadLine());
        }

        [Fact]
        public void GetAttachmentList_AfterTheZipIsRead_ReturnsThePartsAlreadyRead()
        {
            using (IRSMFReader reader = Sample.Factory.CreateRSMFReader(Sample.Write()))
            {
                reader.GetZipAttachmentList();

                // The list still holds the two parts the writer emits, the unnamed text part and
                // rsmf.zip, after the zip has been read.
                Assert.Equal(new[] { null, "rsmf.zip" }, reader.GetAttachmentList().Select(p => p.Filename));
            }
        }

        [Fact]
        public void OneCharacterQuotedBoundary_ListsThePartsAndReadsTheManifest()
        {
            string text = Encoding.ASCII.GetString(Sample.Write().ToArray());
            // Takes the writer's random boundary out of its quoted boundary parameter.
            string boundary = text.Split("boundary=\"")[1].Split('"')[0];
            // Every copy of the boundary becomes "_". The writer's base64 lines cannot contain an
            // underscore, so the body is unchanged.
            using (IRSMFReader reader = Sample.Factory.CreateRSMFReader(new MemoryStream(Encoding.ASCII.GetBytes(text.Replace(boundary, "_")))))
            {
                Assert.Equal(new[] { null, "rsmf.zip" }, reader.GetAttachmentList().Select(p => p.Filename));
                // The sample manifest holds three events.
                Assert.Equal(3, reader.GetRSMFEvents().Count);
            }
        }

        /// <summary>
        /// Checks the sample manifest: three participants, slack and teams conversations, and a
        /// reply that carries a parent, a reaction, a sized attachment, an edit and a custom field.
        /// </summary>
        private static void AssertSampleManifest(List<RSMFParticipant> participants, List<RSMFConversation> conversations, List<RSMFEvent> events)
        {
            Assert.Equal(new[] { "P1", "P2", "P3" }, participants.Select(p => p.id));
            Assert.Equal("alice.png", participants[0].avatar);
            Assert.Equal("red", participants[0].custom["team"]);
            // Platform is compared as a string, the enum name written into the manifest.
            Assert.Equal(new[] { "slack", "teams" }, conversations.Select(c => c.platform));
            Assert.Equal(new[] { "P1", "P2", "P3" }, conversations[0].participants);
            Assert.Equal("food", conversations[0].custom["topic"]);
            Assert.Equal(new[] { "message", "message", "join" }, events.Select(e => e.type));
            RSMFEvent reply = events[1];
            Assert.Equal(("E2", "E1", "P2", "C1"), (reply.id, reply.parent, reply.participant, reply.conversation));
            Assert.Equal(Sample.Start.AddMinutes(1), reply.timestamp);
            Assert.Equal(("+1", 1, "P1"), (reply.reactions[0].value, reply.reactions[0].count, reply.reactions[0].participants.Single()));
            // The attachment size is nullable, so Value reads the 5 bytes.
            Assert.Equal(("photo.jpg", "Photo", 5L), (reply.attachments[0].id, reply.attachments[0].display, reply.attachments[0].size.Value));
            Assert.Equal(("P2", "Hey", "Hi"), (reply.edits[0].participant, reply.edits[0].previous, reply.edits[0].newText));
            Assert.Equal("glad", reply.custom["mood"]);
        }

        /// <summary>
        /// The same manifest has to read alike through the RSMF reader, a manifest reader over the
        /// zip entry, and a manifest reader given the file's path.
        /// </summary>
        [Fact]
        public void Manifest_ReadsTheSameThroughTheReaderAStreamAndAPath()
        {
            MemoryStream rsmf = Sample.Write();
            using (IRSMFReader reader = Sample.Factory.CreateRSMFReader(rsmf))
            {
                AssertSampleManifest(reader.GetRSMFParticipants(), reader.GetRSMFConversations(), reader.GetRSMFEvents());
                Stream manifest = reader.GetZipAttachment(reader.GetZipAttachmentList().Single(e => e.Filename == "rsmf_manifest.json"));
                using (IRSMFManifestReader manifestReader = Sample.Factory.CreateRSMFManifestReader(manifest))
                    AssertSampleManifest(manifestReader.GetParticipants(), manifestReader.GetConversations(), manifestReader.GetEvents());
            }

            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rsmf");
            File.WriteAllBytes(path, rsmf.ToArray());
            using (IRSMFManifestReader manifestReader = Sample.Factory.CreateRSMFManifestReader(path))
                AssertSampleManifest(manifestReader.GetParticipants(), manifestReader.GetConversations(), manifestReader.GetEvents());
        }

        /// <summary>
        /// Returns the base64 lines of a zip holding rsmf_manifest.json with the given text, or
        /// only other.txt when manifest is null.
        /// </summary>
        private static string[] ZipOf(string manifest)
        {
            var zip = new MemoryStream();
            // The writer is disposed before ToArray, because disposing writes the archive's
            // central directory.
            using (IZipWriter writer = Sample.Factory.CreateZipWriter(zip))
                writer.AddArchiveNode(manifest == null ? "other.txt" : "rsmf_manifest.json", new MemoryStream(Encoding.UTF8.GetBytes(manifest ?? "x")), Sample.Start);
            // InsertLineBreaks breaks lines with CRLF every 76 characters, so splitting on CRLF
            // gives the part's body lines.
            return Convert.ToBase64String(zip.ToArray(), Base64FormattingOptions.InsertLineBreaks).Split("\r\n");
        }

        /// <summary>
        /// Builds one part under boundary XYZ with all three headers, a blank line and the body
        /// lines.
        /// </summary>
        private static string[] Part(string contentType, string encoding, string disposition, params string[] body)
        {
            return new[] { "--XYZ", "Content-Type: " + contentType, "Content-Transfer-Encoding: " + encoding, "Content-Disposition: " + disposition, "" }.Concat(body).ToArray();
        }

        /// <summary>
        /// Each case pairs a fragment the error message must contain with the lines of a broken
        /// message.
        /// </summary>
        public static IEnumerable<object[]> Malformed()
        {
            string[] root = { "Content-Type: multipart/mixed; boundary=\"XYZ\"", "" };
            string[] end = { "--XYZ--" };
            string zip = "application/zip";
            string rsmfZip = "attachment; filename=\"rsmf.zip\"";
            // The only part is text, so there is no rsmf.zip.
            yield return new object[] { "No rsmf.zip", root.Concat(Part("text/plain", "7bit", "inline", "text")).Concat(end) };
            yield return new object[] { "No rsmf_manifest.json", root.Concat(Part(zip, "base64", rsmfZip, ZipOf(null))).Concat(end) };
            // The manifest has no events array.
            yield return new object[] { "Failed to parse events", root.Concat(Part(zip, "base64", rsmfZip, ZipOf("{\"participants\":[]}"))).Concat(end) };
            // This case and the next give an unclosed quoted boundary and an empty one.
            yield return new object[] { "The boundary parameter", new[] { "Content-Type: multipart/mixed; boundary=\"XYZ", "" }.Concat(Part(zip, "base64", rsmfZip, "AQID")).Concat(end) };
            yield return new object[] { "The boundary parameter", new[] { "Content-Type: multipart/mixed; boundary=\"\"", "" }.Concat(Part(zip, "base64", rsmfZip, "AQID")).Concat(end) };
            yield return new object[] { "The filename parameter", root.Concat(Part(zip, "base64", "attachment; filename=\"rsmf.zip", "AQID")).Concat(end) };
            // The closing "--XYZ--" line is missing.
            yield return new object[] { "Expected --XYZ before end", root.Concat(Part(zip, "base64", rsmfZip, "AQID")) };
            // An 80-character base64 line is longer than the 76 the reader accepts.
            yield return new object[] { "a line greater than 76", root.Concat(Part(zip, "base64", rsmfZip, new string('A', 80))).Concat(end) };
            // A non-ASCII "é" in a part that is not base64.
            yield return new object[] { "contains high-byte characters", root.Concat(Part("text/plain", "quoted-printable", "inline", "café")).Concat(end) };
        }

        [Theory]
        [MemberData(nameof(Malformed))]
        public void MalformedInput_RaisesRSMFLibraryException(string message, IEnumerable<string> lines)
        {
            using (IRSMFReader reader = Sample.Factory.CreateRSMFReader(Sample.Mime(lines.ToArray())))
            {
                var thrown = Assert.Throws<RSMFLibraryException>(() =>
                {
                    // Errors can come from listing parts, fetching a part or reading events, so
                    // all three run inside the one lambda.
                    foreach (IAttachmentInformation part in reader.GetAttachmentList())
                        reader.GetAttachment(part);
                    reader.GetRSMFEvents();
                });
                Assert.Contains(message, thrown.Message);
            }
        }
    }
}
