/*
 * Exposes a read-only list of meter graph IDs for a process block.
 */
using System.Collections.Generic;

namespace PRIRORA.AudioEngineLib
{
    public interface IGraphableProcessBlock
    {
        IReadOnlyList<MeterGraphID> MeterGraphIDList { get; }
    }
}
