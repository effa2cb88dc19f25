/*
 * Builds one RSMF file in memory with the library's own writer and returns the stream, not
 * rewound. Each attachment's content is its own name, so a test can compare what it reads back
 * with Bytes of that name. Text and Mime help tests read streams and build hand-written files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Relativity.RSMF.Tests
{
    /// <summary>
    /// Writes, through the library's own writer, the RSMF file most tests read.
    /// </summary>
    internal static class Sample
    {
        internal static readonly IRSMFFactory Factory = new RSMFFactory();
        /// <summary>
        /// Event times count from here: E1 at +0, E2 at +1 minute, its edit at +2, E3 at +3; every
        /// attachment gets this as its last write time.
        /// </summary>
        internal static readonly DateTime Start = new DateTime(2024, 5, 1, 9, 0, 0);

        /// <summary>
        /// Alice (avatar alice.png) and Bob talk in C1; E2 replies to E1 and carries photo.jpg;
        /// Carol (avatar carol.png) writes E3 alone in C2.
        /// </summary>
        internal static MemoryStream Write()
        {
            var alice = new RSMFParticipant("P1", "Alice") { avatar = "alice.png", email = "alice@example.com" };
            alice.AddCustomField("team", "red");
            var bob = new RSMFParticipant("P2", "Bob");
            var carol = new RSMFParticipant("P3", "Carol") { avatar = "carol.png" };
            var c1 = new RSMFConversation("C1", "Lunch", ConversationPlatform.slack, ConversationType.channel, new List<RSMFParticipant> { alice, bob, carol });
            c1.AddCustomField("topic", "food");
            var e1 = new RSMFEvent(EventType.message, alice, Start, "C1") { id = "E1", body = "Hello" };
            // The fifth argument makes E2 a reply to E1.
            var e2 = new RSMFEvent(EventType.message, bob, Start.AddMinutes(1), "C1", "E1") { id = "E2", body = "Hi" };
            e2.AddAttachment(new RSMFAttachment("photo.jpg", "Photo", 5));
            e2.AddReaction(new RSMFReaction("+1", new List<string> { "P1" }));
            e2.AddEdit(new RSMFEdit(bob, Start.AddMinutes(2), "Hey", "Hi"));
            e2.AddCustomField("mood", "glad");
            // E3 points at C2 by id; C2 is only added to the writer later, with Carol as its sole
            // participant.
            var e3 = new RSMFEvent(EventType.join, carol, Start.AddMinutes(3), "C2") { id = "E3" };

            var stream = new MemoryStream();
            // The stream is returned after the writer is disposed, so the writer has to leave a
            // caller's stream open.
            using (IRSMFWriter writer = Factory.CreateRSMFWriter(stream))
            {
                writer.AddParticipant(alice);
                writer.AddParticipant(bob);
                writer.AddParticipant(carol);
                writer.AddConversation(c1);
                writer.AddConversation(new RSMFConversation("C2", "Solo", "teams", ConversationType.direct, new List<RSMFParticipant> { carol }));
                writer.AddEvents(new List<RSMFEvent> { e1, e2, e3 });
                // These names match the avatars and E2's attachment, so every reference in the
                // manifest has a zip entry.
                foreach (string name in new[] { "alice.png", "carol.png", "photo.jpg" })
                    writer.AddAttachment(new MemoryStream(Bytes(name)), name, Start);
                writer.WriteRSMFHeaderItem("X-RSMF-Application", "Slack");
                writer.WriteRSMFHeaderItem("X-RSMF-Custodian", "Alice");
                writer.WriteRSMFHeaderItem("X-RSMF-EventCollectionID", "EC-7");
                writer.WriteRSMFHeaderItem("X-RSMF-BeginDate", "2024-05-01");
                // This comes last because CreateRSMFFile closes rsmf.zip, after which no
                // attachment can be added; it throws if no event was added.
                writer.CreateRSMFFile();
            }
            return stream;
        }

        /// <summary>
        /// The content written for each attachment: its own name.
        /// </summary>
        internal static byte[] Bytes(string name)
        {
            return Encoding.ASCII.GetBytes(name);
        }

        internal static string Text(Stream stream)
        {
            // Disposing the reader also disposes the stream, so the stream can't be read again
            // afterwards.
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Joins lines with CRLF into a stream, as a hand-written RSMF file.
        /// </summary>
        internal static MemoryStream Mime(params string[] lines)
        {
            // The trailing CRLF ends the last line too, so the final boundary line is complete.
            return new MemoryStream(Encoding.UTF8.GetBytes(string.Join("\r\n", lines) + "\r\n"));
        }
    }
}
