/*
 * Slices the sample file from Sample.Write and checks the result, its stats, the attachments
 * passed to the callback, and the sliced file read back through a new reader. The tests cover the
 * default options, leaving out parents while keeping every participant, and bad arguments or
 * failures. Those come back in SliceException and are not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Relativity.RSMF.Tests
{
    public class SlicerTests
    {
        /// <summary>
        /// Both callbacks are set here and replace any the caller gave. Each attachment is recorded
        /// as name=content.
        /// </summary>
        private static (RSMFSliceResult result, IRSMFReader sliced, List<string> attachments) Slice(IEnumerable<int> indexes, RSMFSliceOptions options)
        {
            var attachments = new List<string>();
            IRSMFReader sliced = null;
            options.AttachmentCallback = (name, data) => attachments.Add(name + "=" + Sample.Text(data));
            options.SlicedFileCallback = file =>
            {
                // The sliced file is copied so the reader returned from Slice does not depend on
                // the slicer's stream once the callback has returned.
                var copy = new MemoryStream();
                file.CopyTo(copy);
                sliced = Sample.Factory.CreateRSMFReader(copy);
            };
            RSMFSliceResult result = Sample.Factory.CreateRSMFSlicer(Sample.Write()).SliceRSMF(indexes, options);
            return (result, sliced, attachments);
        }

        [Fact]
        public void SliceRSMF_KeepsTheChosenEventsAndWhatTheyNeed()
        {
            // Index 1 is given twice, yet only E2 and its parent E1 come out, so the duplicate
            // counts once.
            var (result, sliced, attachments) = Slice(new[] { 1, 1 }, new RSMFSliceOptions());

            Assert.True(result.Result, result.SliceException?.ToString());
            // Only Alice and Bob take part, so only alice.png and photo.jpg are kept and carol.png
            // is dropped.
            Assert.Equal((2, 2, 1, 2), (result.Stats.EventCount, result.Stats.ParticipantCount, result.Stats.ConversationCount, result.Stats.AttachmentCount));
            Assert.Equal(new[] { "Alice", "Bob" }, result.Stats.Participants);
            Assert.Contains("ReadRsmfFileTime", result.Stats.ApmResults.Keys);
            Assert.Equal(new[] { "alice.png=alice.png", "photo.jpg=photo.jpg" }, attachments);

            Dictionary<string, string> headers = sliced.GetHeaders();
            Assert.Equal(("Slack", "Alice", "EC-7"), (headers["x-rsmf-application"], headers["x-rsmf-custodian"], headers["x-rsmf-eventcollectionid"]));
            // Headers from the source are kept, but the test expects no begin-date header in the
            // sliced file.
            Assert.False(headers.ContainsKey("x-rsmf-begindate"));
            // The chosen event comes first, followed by the parent added for it.
            Assert.Equal(new[] { "E2", "E1" }, sliced.GetRSMFEvents().Select(e => e.id));
            Assert.Equal(new[] { "P1", "P2" }, sliced.GetRSMFParticipants().Select(p => p.id));
            RSMFConversation conversation = sliced.GetRSMFConversations().Single();
            Assert.Equal(("C1", "food"), (conversation.id, conversation.custom["topic"]));
            // The conversation's participants are cut down to the two still used; the order is not
            // checked, so they are sorted first.
            Assert.Equal(new[] { "P1", "P2" }, conversation.participants.OrderBy(p => p));
            Assert.Equal(new[] { "alice.png", "photo.jpg", "rsmf_manifest.json" }, sliced.GetZipAttachmentList().Select(a => a.Filename));
        }

        [Fact]
        public void SliceRSMF_CanLeaveParentsOutAndKeepAllParticipants()
        {
            // With true as the second argument and parents turned off, the test expects E2 alone
            // but all three participants, as well as carol.png.
            var options = new RSMFSliceOptions(null, true) { IncludeParentsOfOrphanedEvents = false };
            var (result, sliced, attachments) = Slice(new[] { 1 }, options);

            Assert.True(result.Result, result.SliceException?.ToString());
            Assert.Equal("E2", sliced.GetRSMFEvents().Single().id);
            Assert.Equal(new[] { "P1", "P2", "P3" }, sliced.GetRSMFParticipants().Select(p => p.id));
            Assert.Equal(new[] { "P1", "P2", "P3" }, sliced.GetRSMFConversations().Single().participants);
            Assert.Equal(new[] { "alice.png=alice.png", "carol.png=carol.png", "photo.jpg=photo.jpg" }, attachments);
        }

        [Fact]
        public void SliceRSMF_ReturnsBadArgumentsAndFailuresInTheResult()
        {
            IRSMFSlicer slicer = Sample.Factory.CreateRSMFSlicer(Sample.Write());
            // Null indexes, null options and an empty index list each come back as an argument
            // exception in the result.
            Assert.IsType<ArgumentNullException>(slicer.SliceRSMF(null, new RSMFSliceOptions()).SliceException);
            Assert.IsType<ArgumentNullException>(slicer.SliceRSMF(new[] { 0 }, null).SliceException);
            Assert.IsType<ArgumentException>(slicer.SliceRSMF(new int[0], new RSMFSliceOptions()).SliceException);

            // An index past the last event leaves nothing to write.
            RSMFSliceResult empty = Slice(new[] { 9 }, new RSMFSliceOptions()).result;
            // The writer's empty-file exception comes back wrapped in an RSMFLibraryException.
            Assert.False(empty.Result);
            Assert.IsType<RSMFEmptyFileException>(Assert.IsType<RSMFLibraryException>(empty.SliceException).InnerException);

            // A message with a header and no parts cannot be read, so slicing fails.
            RSMFSliceResult unreadable = Sample.Factory.CreateRSMFSlicer(Sample.Mime("Subject: no parts", "")).SliceRSMF(new[] { 0 }, new RSMFSliceOptions());
            Assert.False(unreadable.Result);
            Assert.IsType<RSMFLibraryException>(unreadable.SliceException);
        }
    }
}
