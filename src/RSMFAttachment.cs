/*
 * Immutable attachment reference whose id, display name and optional size are all fixed by the
 * constructor.
 */
namespace Relativity.RSMF
{
    internal class RSMFAttachment
    {
        public string id { get; }

        public string display { get; }

        public long? size { get; }

        public RSMFAttachment(string Id, string Display, long? Size)
        {
            id = Id;
            display = Display;
            size = Size;
        }
    }
}
