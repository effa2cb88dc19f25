/*
 * Starts as a failed result with zeroed statistics and no exception; the setters let callers fill
 * it in.
 */
using System;

namespace Relativity.RSMF
{
    internal class RSMFSliceResult
    {
        public RSMFSliceResult()
        {
            this.Result = false;
            this.Stats = new RSMFSliceStatistics();
            this.SliceException = null;
        }

        public bool Result { get; set; }
        public RSMFSliceStatistics Stats { get; set; }
        public Exception SliceException { get; set; }
        
    }
}
