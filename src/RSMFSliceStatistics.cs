/*
 * Accumulates counts for a slice: attachments, events and conversations as integers, participant
 * names in a list, and named results in a string-keyed dictionary of dynamic values. The
 * constructor starts everything at zero or empty.
 */
using System.Collections.Generic;

namespace Relativity.RSMF
{
    internal class RSMFSliceStatistics
    {
        public RSMFSliceStatistics() {
            this.attachmentsPrivate = 0;
            this.eventsPrivate = 0;
            this.conversationsPrivate = 0;
            this.participantsPrivate = new List<string>();
            this._apmResultsPrivate = new Dictionary<string, dynamic>();
        }
     

        private int attachmentsPrivate;
        private int eventsPrivate;
        private int conversationsPrivate;
        private readonly List<string> participantsPrivate;
        private readonly Dictionary<string, dynamic> _apmResultsPrivate; 

        public int AttachmentCount
        {
            get { return attachmentsPrivate; }
        }

        public int EventCount {
            get { return eventsPrivate; }
        }

        public int ConversationCount {
            get { return conversationsPrivate; }
        }

        public int ParticipantCount
        {
            // Counts list entries, so a name added twice counts twice.
            get { return participantsPrivate.Count;}
        }

        /// <summary>
        /// Returns the live list, not a copy, so edits made through it change ParticipantCount.
        /// </summary>
        public List<string> Participants {
            get { return participantsPrivate; }
        }

        public Dictionary<string, dynamic>  ApmResults {
            get { return _apmResultsPrivate; }
        }

        /// <summary>
        /// Adds n, which defaults to 1; a negative n lowers the count.
        /// </summary>
        public void AddAttachment(int n = 1)
        {
            attachmentsPrivate = attachmentsPrivate + n;
        }

        public void AddEvent(int n = 1) {
            eventsPrivate = eventsPrivate + n;
        }
        
        public void AddConversation(int n = 1)
        {
            conversationsPrivate = conversationsPrivate + n;
        }
    
        public void AddParticipant(string participant)
        {
            participantsPrivate.Add(participant);    
        }

        public void AddApmResult(string key, dynamic value)
        {
            // Inserts a new key or replaces the value of an existing one, so a repeated key never
            // throws.
            if (this._apmResultsPrivate.ContainsKey(key))
            {
                this._apmResultsPrivate[key] = value;
            }
            else
            {
                this._apmResultsPrivate.Add(key, value);
            }
        }
    }
}
