/*
 * Two interfaces: one exposes a source's display name and DSP redundancy rank, the other lists
 * meter IDs.
 */
using System.Collections.Generic;

namespace PRIRORA.AudioEngineLib
{
    public interface IRxMessageSource
    {
        string DisplayName { get; }
        PRIRORA.NetworkTypes.Redundancy.RedundancyRank DspRedundancyRank { get; }
    }

    public interface IMeteredProcessBlock
    {
        IReadOnlyList<MeterID> MeterIDList { get; }
    }
}
