/*
 * Round-trip tests for the RSMF and zip writers. Each test builds content through a writer from
 * Sample.Factory, disposes it, then opens a reader on the same path or stream and compares what
 * comes back. The first RSMF test covers participants, conversations, events, an attachment and a
 * custom header, and the second covers read receipts. A third test shows that a file with no
 * events is refused, and the zip test writes one entry to a file path and one to a MemoryStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Relativity.RSMF.Tests
{
    public class WriterTests
    {
        [Fact]
        public void CreateRSMFFile_WritesAFileThatReadsBack()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rsmf");
            // Large enough for several 100-line chunks of base64 in the reader.
            byte[] data = new byte[20000];
            // A fixed seed gives the same bytes on every run, so a failure can be reproduced.
            new Random(7).NextBytes(data);
            var alice = new RSMFParticipant("P1", "Alice");
            // The assertion below expects these arguments in a generator header in
            // name-then-version order, as "Gen 3.1".
            using (IRSMFWriter writer = Sample.Factory.CreateRSMFWriter(path, "3.1", "Gen"))
            {
                writer.AddParticipant(alice);
                writer.AddConversation(new RSMFConversation("C1", "Chat", "sms", ConversationType.direct));
                writer.AddEvents(new List<RSMFEvent> { new RSMFEvent(EventType.message, alice, Sample.Start, "C1") { body = "x" } });
                writer.AddAttachment(new MemoryStream(data), "data.bin", Sample.Start);
                // The custom header is added last, and the assertion expects it right after the
                // version and generator lines.
                writer.WriteRSMFHeaderItem("X-RSMF-Custodian", "Alice");
                writer.CreateRSMFFile();
            }

            // The assertion expects version 2.0.0 although 3.1 was passed to the writer, so the
            // two values differ.
            Assert.StartsWith("X-RSMF-Version: 2.0.0\r\nX-RSMF-Generator: Gen 3.1\r\nX-RSMF-Custodian: Alice\r\n", File.ReadAllText(path));
            using (IRSMFReader reader = Sample.Factory.CreateRSMFReader(path))
            {
                // The header was written as X-RSMF-Custodian but is looked up in lower case.
                Assert.Equal("Alice", reader.GetHeaders()["x-rsmf-custodian"]);
                // Only one attachment was added, so index 0 is data.bin, and its bytes must match
                // the 20000 random bytes exactly.
                Assert.Equal(data, ((MemoryStream)reader.GetZipAttachment(reader.GetZipAttachmentList()[0])).ToArray());
                Assert.Equal("P1", reader.GetRSMFParticipants().Single().id);
                Assert.Equal("sms", reader.GetRSMFConversations().Single().platform);
                Assert.Equal("x", reader.GetRSMFEvents().Single().body);
            }
        }

        [Fact]
        public void ReadReceipts_ReadBackAsWritten()
        {
            var evt = new RSMFEvent(EventType.message, "P1", Sample.Start, "C1");
            evt.AddReadReceipt(new RSMFReadReceipt("P2", Sample.Start.AddMinutes(1), ReadReceiptAction.read));
            var stream = new MemoryStream();
            using (IRSMFWriter writer = Sample.Factory.CreateRSMFWriter(stream))
            {
                writer.AddEvents(new List<RSMFEvent> { evt });
                writer.CreateRSMFFile();
            }

            using (IRSMFReader reader = Sample.Factory.CreateRSMFReader(stream))
            {
                RSMFReadReceipt receipt = reader.GetRSMFEvents().Single().readReceipts.Single();
                // The action was set from the enum but is compared as the string "read", and
                // timestamp is nullable, hence .Value.
                Assert.Equal(("P2", "read", Sample.Start.AddMinutes(1)), (receipt.participant, receipt.action, receipt.timestamp.Value));
            }
        }

        [Fact]
        public void CreateRSMFFile_WithoutEvents_RaisesRSMFEmptyFileException()
        {
            using (IRSMFWriter writer = Sample.Factory.CreateRSMFWriter(new MemoryStream()))
            {
                writer.AddParticipant(new RSMFParticipant("P1", "Alice"));
                // A participant alone is not enough, because CreateRSMFFile throws while no event
                // has been added.
                Assert.Throws<RSMFEmptyFileException>(() => writer.CreateRSMFFile());
            }
        }

        [Fact]
        public void Zip_WritesAndReadsStoredEntriesOnAPathAndAStream()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            var stream = new MemoryStream();
            using (IZipWriter writer = Sample.Factory.CreateZipWriter(path))
                writer.AddArchiveNode("a.txt", new MemoryStream(Sample.Bytes("a.txt")), Sample.Start);
            using (IZipWriter writer = Sample.Factory.CreateZipWriter(stream))
                writer.AddArchiveNode("b.txt", new MemoryStream(Sample.Bytes("b.txt")), Sample.Start);

            using (IZipReader fromPath = Sample.Factory.CreateZipReader(path))
            using (IZipReader fromStream = Sample.Factory.CreateZipReader(stream))
            {
                // Both readers go through the same checks, each paired with the single entry name
                // that its writer added.
                foreach ((IZipReader reader, string name) in new[] { (fromPath, "a.txt"), (fromStream, "b.txt") })
                {
                    ZipArchiveEntry entry = reader.GetArchiveNodes().Single();
                    Assert.Equal((name, Sample.Start), (entry.Name, entry.LastWriteTime.DateTime));
                    // Equal compressed and uncompressed sizes are what a stored entry has, as
                    // opposed to a deflated one.
                    Assert.Equal(entry.Length, entry.CompressedLength);
                    Assert.Equal(name, Sample.Text(reader.GetArchiveNode(name)));
                }
            }
        }
    }
}
