using System;
using System.Collections.Generic;
using System.IO;

namespace Relativity.RSMF
{
    /// <summary>
    /// Reads the headers, MIME parts, rsmf.zip entries and manifest of one RSMF file.
    /// </summary>
    internal interface IRSMFReader : IDisposable
    {
        void SkipHeaders();

        Dictionary<string, string> GetHeaders();

        List<IAttachmentInformation> GetAttachmentList();

        Stream GetAttachment(IAttachmentInformation AttachmentInfo);

        List<IAttachmentInformation> GetZipAttachmentList();

        Stream GetZipAttachment(IAttachmentInformation attachinfo);

        List<RSMFParticipant> GetRSMFParticipants();

        List<RSMFConversation> GetRSMFConversations();

        List<RSMFEvent> GetRSMFEvents();
    }
}
