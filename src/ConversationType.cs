namespace Relativity.RSMF
{
    /// <summary>
    /// Conversation types as the manifest names them.
    /// </summary>
    internal enum ConversationType
    {
        channel,
        direct
    }
}
