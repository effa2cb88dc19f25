/*
 * Checks the JSON that participants, conversations and events produce, and the three ways events
 * can be sorted.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Relativity.RSMF.Tests
{
    public class ModelTests
    {
        [Fact]
        public void JsonSerialize_WritesCustomFieldsAsNameValueArraysAndLeavesNullsOut()
        {
            var alice = new RSMFParticipant("P1", "Alice") { email = "a@x.y" };
            alice.AddCustomField("team", "red");
            alice.AddCustomField("floor", "2");
            var conversation = new RSMFConversation("C1", "Chat", ConversationPlatform.sms, ConversationType.direct, new List<RSMFParticipant> { alice });
            var evt = new RSMFEvent(EventType.message, alice, Sample.Start, "C1") { id = "E1" };
            evt.AddReaction(new RSMFReaction("+1", new List<string> { "P1" }));

            // Custom fields come out as an array of name/value objects in the order they were
            // added, and unset members such as avatar are left out.
            Assert.Equal("{\"id\":\"P1\",\"display\":\"Alice\",\"email\":\"a@x.y\",\"custom\":[{\"name\":\"team\",\"value\":\"red\"},{\"name\":\"floor\",\"value\":\"2\"}]}", alice.JsonSerialize());
            Assert.Equal("{\"id\":\"C1\",\"display\":\"Chat\",\"platform\":\"sms\",\"type\":\"direct\",\"participants\":[\"P1\"]}", conversation.JsonSerialize());
            // The timestamp has no zone or fraction, and the reaction's count of 1 goes with its
            // single participant.
            Assert.Equal("{\"id\":\"E1\",\"type\":\"message\",\"participant\":\"P1\",\"timestamp\":\"2024-05-01T09:00:00\",\"conversation\":\"C1\",\"reactions\":[{\"value\":\"+1\",\"count\":1,\"participants\":[\"P1\"]}]}", evt.JsonSerialize());
        }

        [Fact]
        public void Sort_OrdersByConversationThenTimeOrByTimeThenConversation()
        {
            // These events are built from a participant id string, not from an RSMFParticipant.
            var events = new List<RSMFEvent>
            {
                new RSMFEvent(EventType.message, "P1", Sample.Start.AddMinutes(1), "C2") { id = "a" },
                new RSMFEvent(EventType.message, "P1", Sample.Start.AddMinutes(2), "C1") { id = "b" },
                new RSMFEvent(EventType.message, "P1", Sample.Start.AddMinutes(1), "C1") { id = "c" },
                new RSMFEvent(EventType.message, "P1", Sample.Start, "C2") { id = "d" },
            };

            // Default order is conversation, then time: C1 gives c (+1 min) and b (+2), then C2
            // gives d (+0) and a (+1), so "cbda".
            events.Sort();
            Assert.Equal("cbda", string.Concat(events.Select(e => e.id)));
            // Time first: d at +0, then c and a both at +1, with C1's c before C2's a, then b at
            // +2, so "dcab".
            events.Sort(new EventSortedByTimeAndChannel());
            Assert.Equal("dcab", string.Concat(events.Select(e => e.id)));
            // The explicit channel-then-time comparer gives the same order as the default sort.
            events.Sort(new EventSortedByChannelAndTime());
            Assert.Equal("cbda", string.Concat(events.Select(e => e.id)));
        }
    }
}
