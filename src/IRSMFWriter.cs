using System;
using System.Collections.Generic;
using System.IO;

namespace Relativity.RSMF
{
    /// <summary>
    /// Gathers participants, conversations, events, attachments and header items, then writes them
    /// as one RSMF file.
    /// </summary>
    internal interface IRSMFWriter : IDisposable
    {
        void AddParticipant(RSMFParticipant participant);

        void AddConversation(RSMFConversation conversation);

        void AddEvents(List<RSMFEvent> events);

        void AddAttachment(Stream data, string filename, DateTime lastWriteTime);

        void WriteRSMFHeaderItem(string name, string value);

        void CreateRSMFFile();
    }
}
