namespace Relativity.RSMF
{
    /// <summary>
    /// Event types as the manifest names them; each is written by its name, so they stay lower
    /// case.
    /// </summary>
    internal enum EventType
    {
        message,
        disclaimer,
        join,
        leave,
        topicchange,
        unknown
    }
}
