/*
 * Models one conversation for JSON output through Newtonsoft.Json. Participants are kept as a list
 * of ids, and custom fields as a dictionary that KVPConverter writes as an array of name/value
 * objects. JsonSerialize drops null properties, so custom, icon, custodian and a null type appear
 * only once they are set. The three constructors differ only in whether platform and type arrive
 * as enums, turned into their member names by ToString, or as strings.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Relativity.RSMF
{
    internal class RSMFConversation : IRSMFCustomDataDto
    {
        public string id { get; }

        public string display { get; }

        public string platform { get; }

        public string custodian { get; set; }

        public string icon { get; set; }

        public string type { get; }

        private List<string> _ParticipantsList = null;

        public IReadOnlyList<string> participants
        {
            get
            {
                return _ParticipantsList;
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

        public RSMFConversation(string Id, string Display, ConversationPlatform Platform, ConversationType? ConvoType, List<RSMFParticipant> Participants = null)
        {
            id = Id;
            display = Display;
            platform = Platform.ToString();
            type = ConvoType?.ToString();

            // Every constructor leaves this list non-null, so participants is always written, as
            // an empty array when none were given; ids from the argument are copied with any
            // repeats kept.
            _ParticipantsList = (Participants == null) ? new List<string>() : Participants.Select(p => p.id).ToList();
        }

        public RSMFConversation(string Id, string Display, string Platform, ConversationType? ConvoType, List<RSMFParticipant> Participants = null)
        {
            id = Id;
            display = Display;
            platform = Platform;
            type = ConvoType?.ToString();

            _ParticipantsList = (Participants == null) ? new List<string>() : Participants.Select(p => p.id).ToList();
        }

        public RSMFConversation(string Id, string Display, string Platform, string ConvoType, List<RSMFParticipant> Participants = null)
        {
            id = Id;
            display = Display;
            platform = Platform;
            type = ConvoType;

            _ParticipantsList = (Participants == null) ? new List<string>() : Participants.Select(p => p.id).ToList();
        }

        public void AddCustomField(string name, string value)
        {
            // The dictionary is created on first use, so until then custom is null and left out of
            // the JSON.
            if (CustomData == null)
                CustomData = new Dictionary<string, string>();
            // Indexer assignment, so adding a name a second time replaces its earlier value
            // instead of throwing.
            CustomData[name] = value;
        }

        public void IncludeParticipant(RSMFParticipant Participant)
        {
            // An id already in the list is skipped, so each id appears once and keeps the position
            // where it was first added.
            if (!_ParticipantsList.Contains(Participant.id))
                _ParticipantsList.Add(Participant.id);
        }

        public void IncludeParticipant(string ParticipantId)
        {
            if (!_ParticipantsList.Contains(ParticipantId))
                _ParticipantsList.Add(ParticipantId);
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
    }
}
