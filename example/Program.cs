/*
 * Builds two participants and three events in one conversation, writes them to a temporary RSMF
 * file with two attachments and a custom header, then reads that file back and prints its headers,
 * MIME parts, zip entries and events. It then slices that file down to one event and prints the
 * sliced file's events and counts. The three steps run in order on the same path, and each closes
 * its file before the next opens it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Relativity.RSMF;

// Writes a small RSMF file, reads it back, then slices out its reply.
IRSMFFactory factory = new RSMFFactory();
string path = Path.Combine(Path.GetTempPath(), "example.rsmf");

var alice = new RSMFParticipant("P1", "Alice") { avatar = "alice.png", email = "alice@example.com" };
var bob = new RSMFParticipant("P2", "Bob");
var start = new DateTime(2024, 5, 1, 9, 0, 0);
var hello = new RSMFEvent(EventType.message, alice, start, "C1") { id = "E1", body = "Hello Bob" };
// Passing "E1" as the last argument makes this event a reply whose parent is hello.
var reply = new RSMFEvent(EventType.message, bob, start.AddMinutes(1), "C1", "E1") { id = "E2", body = "Hi Alice" };
var photo = new RSMFEvent(EventType.message, alice, start.AddMinutes(2), "C1") { id = "E3", body = "A photo" };
photo.AddAttachment(new RSMFAttachment("photo.jpg", "photo.jpg", 5));

using (IRSMFWriter writer = factory.CreateRSMFWriter(path))
{
    writer.AddParticipant(alice);
    writer.AddParticipant(bob);
    writer.AddConversation(new RSMFConversation("C1", "Lunch", ConversationPlatform.slack, ConversationType.channel, new List<RSMFParticipant> { alice, bob }));
    writer.AddEvents(new List<RSMFEvent> { hello, reply, photo });
    writer.AddAttachment(new MemoryStream(Encoding.ASCII.GetBytes("PNG..")), "alice.png", start);
    writer.AddAttachment(new MemoryStream(Encoding.ASCII.GetBytes("JPEG.")), "photo.jpg", start);
    writer.WriteRSMFHeaderItem("X-RSMF-Custodian", "Alice");
    // Throws RSMFEmptyFileException if no events were added; the manifest is added to rsmf.zip
    // after both attachments, so it is the last zip entry listed below.
    writer.CreateRSMFFile();
}
Console.WriteLine($"Wrote {path}");

using (IRSMFReader reader = factory.CreateRSMFReader(path))
{
    foreach (var header in reader.GetHeaders())
        Console.WriteLine($"header {header.Key}: {header.Value}");
    // The writer's first part is a text/plain part with no filename, so it prints "(no name)"; the
    // second is rsmf.zip.
    foreach (var part in reader.GetAttachmentList())
        Console.WriteLine($"MIME part {part.Filename ?? "(no name)"}, {part.ContentType}, {reader.GetAttachment(part).Length} bytes");
    foreach (var entry in reader.GetZipAttachmentList())
        Console.WriteLine($"zip entry {entry.Filename}, {reader.GetZipAttachment(entry).Length} bytes");
    foreach (var evt in reader.GetRSMFEvents())
        Console.WriteLine($"event {evt.JsonSerialize()}");
}

using (FileStream source = File.OpenRead(path))
{
    string slicedEvents = null;
    var options = new RSMFSliceOptions(sliced => slicedEvents = string.Join(Environment.NewLine,
        factory.CreateRSMFReader(sliced).GetRSMFEvents().ConvertAll(e => "sliced event " + e.JsonSerialize())), false);
    RSMFSliceResult result = factory.CreateRSMFSlicer(source).SliceRSMF(new[] { 1 }, options);
    Console.WriteLine($"slice: {result.Result}, {result.Stats.EventCount} events, {result.Stats.ParticipantCount} participants, "
        + $"{result.Stats.ConversationCount} conversations, {result.Stats.AttachmentCount} attachments");
    Console.WriteLine(slicedEvents);
}
