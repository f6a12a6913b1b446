using System;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This tells you and indication of the operation status of state of
    /// an assignable.
    /// </summary>
    [Obsolete("This is no longer used but might exist in old showfiles.")]
    public enum AssignerTxStatus
    {
        /// <summary>
        /// Kept, with explicit numbers, so values stored in older showfiles still map to the same
        /// members.
        /// </summary>
        Unknown = 0,
        Batched = 1,
        FailedToBatch = 2,
        BatchTxOk = 3,
        BatchTxFailed = 4,
    }
}
