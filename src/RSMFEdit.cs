/*
 * Describes one edit to an event's text: who made it, when, and the text before and after, with
 * newText written under the JSON name new.
 */
using Newtonsoft.Json;
using System;

namespace Relativity.RSMF
{
    internal class RSMFEdit
    {
        public string participant { get; }

        public DateTime? timestamp { get; }

        public string previous { get; set; }

        [JsonProperty(PropertyName = "new")]
        public string newText { get; set; }

        /// <summary>
        /// The participant object is reduced to its id, and the previous text comes before the new
        /// text in the parameter order.
        /// </summary>
        public RSMFEdit(RSMFParticipant participant, DateTime? timestamp = null, string previousText = null, string newText = null)
        {
            this.participant = participant.id;
            this.timestamp = timestamp;
            this.newText = newText;
            this.previous = previousText;
        }

        public RSMFEdit(string participantId, DateTime? timestamp = null, string previousText = null, string newText = null)
        {
            this.participant = participantId;
            this.timestamp = timestamp;
            this.newText = newText;
            this.previous = previousText;
        }
    }
}
