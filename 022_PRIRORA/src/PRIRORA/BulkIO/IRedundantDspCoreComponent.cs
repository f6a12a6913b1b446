using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Interface contract for objects which are redundant relative to a DSP core.
    /// </summary>
    public interface IRedundantDspCoreComponent
    {
        /// <summary>
        /// Gets the rank of this object.  Object's with the same rank are considered a pair;
        /// only one object of a given rank can be active at the same time.
        /// </summary>
        RedundancyRank DspCoreRedundancyRank { get; }
    }
}
