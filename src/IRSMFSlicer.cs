using System.Collections.Generic;

namespace Relativity.RSMF
{
    /// <summary>
    /// Makes a new RSMF file from the chosen events of another.
    /// </summary>
    internal interface IRSMFSlicer
    {
        RSMFSliceResult SliceRSMF(IEnumerable<int> EventIndexes, RSMFSliceOptions Options);
    }
}
