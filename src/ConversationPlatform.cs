namespace Relativity.RSMF
{
    /// <summary>
    /// A few well-known platforms, written into the manifest by name; other platforms are given
    /// as plain strings.
    /// </summary>
    internal enum ConversationPlatform
    {
        sms,
        slack,
        teams,
        whatsapp,
        bloomberg,
        unknown
    }
}
