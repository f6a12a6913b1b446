using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// One channel's true peak meter (signal or peak hold) of a true peak meter block: the block's meter
    /// blockMeterIndex, grouped by the block's grouping-aware function (written from TruePeakMeter's calls,
    /// which no file held).
    /// </summary>
    internal class TruePeakMeterFunction : AudioBlockGroupAwareMeterAssignerFunction
    {
        public TruePeakMeterFunction(string name, AssignerRegularity regularity, int regular, int index, BitmapSettings block, ProcessingBlockGroupingAwareFunction groupingFunction, int blockMeterIndex)
            : base(name, regularity, regular, index, block, null, blockMeterIndex)
        {
            PriroraAssert.Assert(groupingFunction == block.GroupingAwareFunction);
        }

        /// <summary>
        /// The format component of the channel this meter shows (set by the block from its format); null: the
        /// block's own format decides.
        /// </summary>
        public FormatComponent FormatComponent { get; set; }

        protected override MeterPrepareEventArgs.SourceInfo GetSourceInfo(ProcessingBlock meterableProcessingBlock, int blockMeterIndex, int legNumberInBlock)
        {
            MeterPrepareEventArgs.SourceInfo sourceInfo = base.GetSourceInfo(meterableProcessingBlock, blockMeterIndex, legNumberInBlock);
            if (sourceInfo != null && FormatComponent != null)
            {
                sourceInfo = new MeterPrepareEventArgs.SourceInfo(sourceInfo.MeterEntry, FormatComponent.ToMeterSourceFormattingInfo());
            }

            return sourceInfo;
        }
    }
}
