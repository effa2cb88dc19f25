/*
 * Defines an event record for JSON output and two orderings for sorting events.
 * EventSortedByChannelAndTime and CompareTo group by conversation id and then order by time, while
 * EventSortedByTimeAndChannel orders by time and breaks ties by conversation. Reactions,
 * attachments and edits report null while empty, so JsonSerialize, which ignores nulls, leaves
 * them out. Read receipts and custom fields stay null until the first add. Participant, type and
 * timestamp are fixed by the constructor, and the other properties can be set afterwards.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Relativity.RSMF
{
    internal class EventSortedByChannelAndTime : Comparer<RSMFEvent>
    {
        /// <summary>
        /// Nullable.Compare puts a null timestamp before any value, and string.Compare puts a null
        /// conversation id before any other. For example, an event in conversation b at 10:00 sorts
        /// after one in conversation a at 11:00.
        /// </summary>
        public override int Compare(RSMFEvent x, RSMFEvent y)
        {
            // Groups all events in a given conversation with each other sorting chronologically
            // so that all events within a conversation are adjacent
            return (x.conversation == y.conversation) ? Nullable.Compare<DateTime>(x.timestamp, y.timestamp) : string.Compare(x.conversation, y.conversation);
        }
    }

    internal class EventSortedByTimeAndChannel : Comparer<RSMFEvent>
    {
        /// <summary>
        /// With events in conversation b at 10:00 and conversation a at 11:00, the b event comes
        /// first here. Two events with equal timestamps, including two null ones, are ordered by
        /// conversation id.
        /// </summary>
        public override int Compare(RSMFEvent x, RSMFEvent y)
        {
            // Sorts chronologically irrespective of conversation groupings.
            // Multiple events can and will occur at the same point in time.
            // In this case, events will be grouped together by their conversation
            return (x.timestamp == y.timestamp) ? string.Compare(x.conversation, y.conversation) : Nullable.Compare<DateTime>(x.timestamp, y.timestamp);
        }
    }

    internal class RSMFEvent : IComparable<RSMFEvent>, IRSMFCustomDataDto
    {
        private string _Participant = null;

        /// <summary>
        /// The attribute leaves out a null id even when the event is serialized with settings that
        /// keep nulls.
        /// </summary>
        [JsonProperty(PropertyName = "id", NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; }

        public string type { get; }

        public string parent { get; set; }

        public string body { get; set; }

        public string participant
        {
            get
            {
                return _Participant;
            }
        }

        public DateTime? timestamp { get; }

        public string conversation { get; set; }

        public bool? deleted { get; set; }

        public string importance { get; set; }

        private List<RSMFReaction> _ReactionsList = new List<RSMFReaction>();
        
        public IReadOnlyList<RSMFReaction> reactions
        {
            get
            {
                // Returning null for an empty list is what lets the null-ignoring serializer drop
                // the reactions key.
                return (_ReactionsList.Count > 0 ? _ReactionsList : null);
            }
        }

        private List<RSMFAttachment> _AttachmentsList = new List<RSMFAttachment>();

        public IReadOnlyList<RSMFAttachment> attachments
        {
            get
            {
                return (_AttachmentsList.Count > 0 ? _AttachmentsList : null);
            }
        }

        private Dictionary<string, string> CustomData;

        [JsonConverter(typeof(KVPConverter))]
        public IReadOnlyDictionary<string, string> custom
        {
            get
            {
                return CustomData;
            }
        }

        private List<RSMFEdit> _EditsList = new List<RSMFEdit>();

        public IReadOnlyList<RSMFEdit> edits
        {
            get
            {
                return (_EditsList.Count > 0 ? _EditsList : null);
            }
        }

        public string direction { get; set; }

        /// <summary>
        /// Unlike the other lists this one starts null, so passing an empty list to AddReadReceipt
        /// still produces an empty read_receipts array.
        /// </summary>
        private List<RSMFReadReceipt> _ReadReceiptList = null;

        [JsonProperty(PropertyName = "read_receipts")]
        public IReadOnlyList<RSMFReadReceipt> readReceipts
        {
            get
            {
                return _ReadReceiptList;
            }
        }

        public RSMFEvent(EventType? eventType, RSMFParticipant participant, DateTime? eventTime, string convId, string parentEventId = null)
        {
            // A null eventType gives an empty string here, because Nullable ToString returns empty
            // when there is no value, so type is still written.
            type = eventType.ToString();
            _Participant = participant.id;
            timestamp = eventTime;
            conversation = convId;
            parent = parentEventId;
        }

        public RSMFEvent(EventType? eventType, string participantId, DateTime? eventTime, string convId, string parentEventId = null)
        {
            type = eventType.ToString();
            _Participant = participantId;
            timestamp = eventTime;
            conversation = convId;
            parent = parentEventId;
        }

        public RSMFEvent(string eventType, RSMFParticipant participant, DateTime? eventTime, string convId, string parentEventId = null)
        {
            type = eventType.ToString();
            _Participant = participant.id;
            timestamp = eventTime;
            conversation = convId;
            parent = parentEventId;
        }

        public RSMFEvent(string eventType, string participantId, DateTime? eventTime, string convId, string parentEventId = null)
        {
            type = eventType.ToString();
            _Participant = participantId;
            timestamp = eventTime;
            conversation = convId;
            parent = parentEventId;
        }

        public void AddReaction(RSMFReaction reaction)
        {
            // There is no duplicate check here, or for attachments and edits, so the same item
            // added twice appears twice.
            _ReactionsList.Add(reaction);
        }

        public void AddAttachment(RSMFAttachment att)
        {
            _AttachmentsList.Add(att);
        }

        public void AddEdit(RSMFEdit edit)
        {
            _EditsList.Add(edit);
        }

        public void AddCustomField(string name, string value)
        {
            if (this.CustomData == null)
                this.CustomData = new Dictionary<string, string>();

            // Indexer assignment, so a repeated name replaces its earlier value.
            this.CustomData[name] = value;
        }

        public void AddReadReceipt(RSMFReadReceipt receipt)
        {
            if (this._ReadReceiptList == null)
                this._ReadReceiptList = new List<RSMFReadReceipt>();

            this._ReadReceiptList.Add(receipt);
        }

        public void AddReadReceipt(List<RSMFReadReceipt> receipts)
        {
            if (this._ReadReceiptList == null)
                this._ReadReceiptList = new List<RSMFReadReceipt>();

            // Receipts are appended in the order given, with no duplicate check.
            this._ReadReceiptList.AddRange(receipts);
        }

        public string JsonSerialize()
        {
            JsonSerializerSettings settings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };

            return JsonConvert.SerializeObject(this, settings);
        }

        /// <summary>
        /// Uses the same ordering as EventSortedByChannelAndTime, so calling List.Sort without a
        /// comparer keeps each conversation's events together in time order.
        /// </summary>
        public int CompareTo(RSMFEvent comp)
        {
            // Groups all events in a given conversation with each other sorting chronologically
            // so that all events within a conversation are adjacent
            return (comp.conversation == conversation) ? Nullable.Compare<DateTime>(timestamp, comp.timestamp) : string.Compare(conversation, comp.conversation);
        }
    }
}
