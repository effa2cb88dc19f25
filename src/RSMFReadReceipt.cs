/*
 * Immutable read-receipt record holding a participant id, an optional timestamp and the action as
 * text.
 */
using System;

namespace Relativity.RSMF
{
    internal class RSMFReadReceipt
    {
        public string participant { get; }

        public DateTime? timestamp { get; }

        public string action { get; }

        /// <summary>
        /// The overloads that take the enum store its member name, or null when the action is
        /// omitted; participant objects are reduced to their id.
        /// </summary>
        public RSMFReadReceipt(RSMFParticipant participant, DateTime? timestamp = null, ReadReceiptAction? action = null)
        {
            this.participant = participant.id;
            this.timestamp = timestamp;
            this.action = action?.ToString();
        }

        public RSMFReadReceipt(string participant, DateTime? timestamp = null, ReadReceiptAction? action = null)
        {
            this.participant = participant;
            this.timestamp = timestamp;
            this.action = action?.ToString();
        }

        /// <summary>
        /// The string-action overloads store the text as given and take it before the timestamp, so
        /// the action cannot be left out.
        /// </summary>
        public RSMFReadReceipt(RSMFParticipant participant, string action, DateTime? timestamp = null)
        {
            this.participant = participant.id;
            this.timestamp = timestamp;
            this.action = action;
        }

        public RSMFReadReceipt(string participant, string action, DateTime? timestamp = null)
        {
            this.participant = participant;
            this.timestamp = timestamp;
            this.action = action;
        }
    }
}
