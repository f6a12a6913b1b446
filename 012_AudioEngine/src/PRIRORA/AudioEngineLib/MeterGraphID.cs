/*
 * Immutable record of a set of meters within one block, which GetFirstMeterEntry turns into the
 * MeterEntry for the set's first meter.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioEngineLib
{
    public class MeterGraphID
    {
        private readonly int type;              // meter type
        private readonly int blockNum;          // block number
        private readonly int numMetersPerBlock; // number of meters per block
        private readonly int meterOffset;       // Offset from block start to this meter set.
        private readonly int numMeters;         // Number in this meter set.

        public MeterGraphID(int meterType, int blockNum, int numMetersPerBlock, int meterOffset = 0, int? numMeters = null)
        {
            type = meterType;
            this.blockNum = blockNum;
            this.numMetersPerBlock = numMetersPerBlock;
            this.meterOffset = meterOffset;
            // When numMeters is omitted, the set covers the whole block.
            this.numMeters = numMeters ?? numMetersPerBlock;
        }

        public int MeterType => type;

        public int BlockNum => blockNum;

        public int NumMetersPerBlock => numMetersPerBlock;

        public int MeterOffset => meterOffset;

        public int NumMeters => numMeters;

        public MeterEntry GetFirstMeterEntry()
        {
            // The index is the block's start plus the offset; for example, block 3 with 8 meters
            // per block and offset 2 gives 3*8+2 = 26.
            return new MeterEntry((short) MeterType, BlockNum*NumMetersPerBlock + MeterOffset, 0);
        }
    }
}
