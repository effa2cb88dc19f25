using System;
using System.Collections.Generic;

namespace Relativity.RSMF
{
    /// <summary>
    /// Reads the participants, conversations and events of one rsmf_manifest.json.
    /// </summary>
    internal interface IRSMFManifestReader : IDisposable
    {
        List<RSMFParticipant> GetParticipants();

        List<RSMFConversation> GetConversations();

        List<RSMFEvent> GetEvents();
    }
}
