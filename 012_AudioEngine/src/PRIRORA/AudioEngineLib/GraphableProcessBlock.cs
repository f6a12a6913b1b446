/*
 * Adds to ProcessBlock a fixed list of MeterGraphID values, exposed read-only through
 * MeterGraphIDList; the first constructor wraps a single ID in a one-item list.
 */
using System.Collections.Generic;

namespace PRIRORA.AudioEngineLib
{
    public abstract class GraphableProcessBlock : ProcessBlock, IGraphableProcessBlock
    {
        private readonly IReadOnlyList<MeterGraphID> meterGraphIDList;

        protected GraphableProcessBlock(ISendsToConnections connections, int blockNum, MeterGraphID meterGraphID) 
            : base(connections, blockNum)
        {
            meterGraphIDList = new List<MeterGraphID> { meterGraphID };
        }

        protected GraphableProcessBlock(ISendsToConnections connections, int num, List<MeterGraphID> meterGraphIDs)
            : base(connections, num)
        {
            // Copies the caller's list, so later changes to it are not seen here; a null list
            // throws.
            meterGraphIDList = new List<MeterGraphID>(meterGraphIDs);
        }

        public IReadOnlyList<MeterGraphID> MeterGraphIDList => meterGraphIDList;
    }
}
