namespace Relativity.RSMF
{
    /// <summary>
    /// Enums for the MIME encodings and content types named in attachment headers.
    /// </summary>
    internal class RSMFChoices
    {
        /// <summary>
        /// the ContentEncodingChoices are copied out of the .Net Framework Library to be
        /// used in determining which encoding was, in the original RSMF stream, used.
        /// </summary>
        public enum ContentEncodingChoice
        {
            BASE64,
            QUOTEDPRINTABLE,
            EIGHTBIT,
            SEVENBIT,
            BINARY
        };

        /// <summary>
        /// the ContentTypeChoices are copied out of the .Net Framework Library to be
        /// used in determining which content type was, in the original RSMF stream, used.
        /// </summary>
        public enum ContentTypeChoices
        {
            unknown,
            text,
            multipart,
            message,
            image,
            audio,
            video,
            application
        } ;
    }
}
