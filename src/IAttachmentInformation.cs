namespace Relativity.RSMF
{
    /// <summary>
    /// What a caller may read of a MIME part or a zip entry listed by an IRSMFReader.
    /// </summary>
    internal interface IAttachmentInformation
    {
        string Filename { get; }

        RSMFChoices.ContentTypeChoices ContentType { get; }
    }
}
