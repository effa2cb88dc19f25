namespace Relativity.RSMF
{
    /// <summary>
    /// Read receipt actions as the manifest names them.
    /// </summary>
    internal enum ReadReceiptAction
    {
        read,
        delivered
    }
}
