/*
 * Carries the callbacks and flags for a slice operation. The two-argument constructor leaves
 * AttachmentCallback null. The parameterless constructor leaves both callbacks null and
 * PreserveAllParticipants false.
 */
namespace Relativity.RSMF
{
    internal class RSMFSliceOptions
    {
        public RSMFAttachmentCallback AttachmentCallback { get; set; }
        public RSMFSlicedFileCallback SlicedFileCallback { get; set; }
        public bool PreserveAllParticipants { get; set; }
        /// <summary>
        /// No constructor sets this, so it stays null unless a caller assigns it.
        /// </summary>
        public bool? IncludeParentsOfOrphanedEvents { get; set; }

        public RSMFSliceOptions(RSMFSlicedFileCallback slicedFileCallback, RSMFAttachmentCallback attachmentCallback, bool preserveAllParticipants)
        {
            SlicedFileCallback = slicedFileCallback;
            AttachmentCallback = attachmentCallback;            
            PreserveAllParticipants = preserveAllParticipants;
        }

        public RSMFSliceOptions(RSMFSlicedFileCallback slicedFileCallback, bool preserveAllParticipants)
        {
            SlicedFileCallback = slicedFileCallback;
            AttachmentCallback = null;
            PreserveAllParticipants = preserveAllParticipants;
        }

        public RSMFSliceOptions()
        {
            
        }
    }
}
