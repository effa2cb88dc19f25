/*
 * Records one reaction value, the ids of the participants who gave it, and a count. The
 * IncludeParticipant overloads create the id list on first use and skip ids already in it. Each of
 * them then sets count to the list's size, so after any such call count matches participants.
 */
using System.Collections.Generic;
using System.Linq;

namespace Relativity.RSMF
{
    internal class RSMFReaction
    {
        public string value { get; }

        public int? count { get; set; }


        private List<string> _ParticipantsList = null;

        public IReadOnlyList<string> participants
        {
            get
            {
                return _ParticipantsList;
            }
        }

        /// <summary>
        /// Leaves participants and count null; both are set by the first IncludeParticipant call.
        /// </summary>
        public RSMFReaction(string reaction)
        {
            value = reaction;
        }

        public RSMFReaction(string reaction, List<RSMFParticipant> Participants)
        {
            value = reaction;
            if (Participants != null)
                _ParticipantsList = Participants.Select(p => p.id).ToList();
        }

        public RSMFReaction(string reaction, List<string> Participants)
        {
            value = reaction;
            if (Participants != null)
            {
                _ParticipantsList = new List<string>(Participants);
                // Copies the given list, so later changes to the caller's list do not reach this
                // reaction, and sets count to the copy's length.
                count = _ParticipantsList.Count;
            }
        }

        public void IncludeParticipant(RSMFParticipant Participant)
        {
            if (_ParticipantsList == null)
                _ParticipantsList = new List<string>(new[] {Participant.id});
            else if (!_ParticipantsList.Contains(Participant.id))
                _ParticipantsList.Add(Participant.id);

            this.count = _ParticipantsList.Count;
        }

        public void IncludeParticipant(List<RSMFParticipant> Participants)
        {
            if (_ParticipantsList == null)
                _ParticipantsList = new List<string>();

            // The filter runs before AddRange and compares against ids already present, so
            // existing a plus incoming a and b gives a, b with count 2.
            _ParticipantsList.AddRange(Participants.Select(x => x.id).Where(y => !_ParticipantsList.Contains(y)).ToList());
            count = _ParticipantsList.Count;
        }

        public void IncludeParticipant(string ParticipantId)
        {
            if (_ParticipantsList == null)
                _ParticipantsList = new List<string>(new[] {ParticipantId});
            else if (!_ParticipantsList.Contains(ParticipantId))
                _ParticipantsList.Add(ParticipantId);

            count = _ParticipantsList.Count;
        }

        public void IncludeParticipant(List<string> Participants)
        {
            if (_ParticipantsList == null)
                _ParticipantsList = new List<string>(Participants);
            else
                _ParticipantsList.AddRange(Participants.Where(y => !_ParticipantsList.Contains(y)).ToList());

            count = _ParticipantsList.Count;
        }
    }
}
