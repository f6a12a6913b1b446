/*
 * A meter assigner that reads its meter source info from a separately held block instead of the
 * metered block passed to the base. GetSourceInfo always substitutes that block, and AddDrive
 * swaps it and then calls the base's UpdateMeterSourceInfo.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    internal class ServerToken: AudioBlockGroupAwareMeterAssignerFunction
    {
        private                   BitmapSettings BitmapSettings_Block;

        /// <summary>
        /// Meter of the block's meter blockMeterIndex, read from sourceBlock until AddDrive sets
        /// another block (written from MenuSettings' calls, which no file held).
        /// </summary>
        public ServerToken(string name, AssignerRegularity regularity, int regular, int index, BitmapSettings block, BitmapSettings sourceBlock, ProcessingBlockGroupingAwareFunction groupingFunction, int blockMeterIndex)
            : base(name, regularity, regular, index, block, null, blockMeterIndex)
        {
            // The grouping function is only checked here, not passed on; it must be the one the
            // metered block already carries.
            PriroraAssert.Assert(groupingFunction == block.GroupingAwareFunction);
            BitmapSettings_Block = sourceBlock;
        }

        /// <summary>
        /// meterableProcessingBlock is ignored; the stored block is passed instead, with the other
        /// arguments unchanged.
        /// </summary>
        protected override MeterPrepareEventArgs.SourceInfo GetSourceInfo(ProcessingBlock meterableProcessingBlock, int blockMeterIndex, int legNumberInBlock)
        {
            return base.GetSourceInfo(BitmapSettings_Block, blockMeterIndex, legNumberInBlock);
        }

        public void AddDrive(BitmapSettings nameToken)
        {
            BitmapSettings_Block = nameToken;
            UpdateMeterSourceInfo();
        }
    }
}
