using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// One channel's true peak meter (signal or peak hold) of a true peak meter block: the block's meter
    /// blockMeterIndex, grouped by the block's grouping-aware function (issue 82: written from TruePeakMeter's calls,
    /// which no file held).
    /// </summary>
    internal class TruePeakMeterFunction : AudioBlockGroupAwareMeterAssignerFunction
    {
        public TruePeakMeterFunction(string name, AssignerRegularity regularity, int regular, int index, BitmapSettings block, ProcessingBlockGroupingAwareFunction groupingFunction, int blockMeterIndex)
            : base(name, regularity, regular, index, block, null, blockMeterIndex)
        {
            PriroraAssert.Assert(groupingFunction == block.GroupingAwareFunction);
        }
    }
}
