/*
 * Supplies meter source data for the grouping-aware meter base by asking a block that implements
 * IProvidesDspMeters for the entry at a meter index and leg, then pairing it with formatting
 * through BuildSourceInfo. The base type calls GetSourceInfo for its own block, its slaves, its
 * siblings or its legs, depending on format behaviour, and drops any null result.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// A <see cref="MeterAssignerFunction"/> which takes a <see cref="MeterSourceInfo"/> from a <see cref="IProvidesDspMeters"/>.
    /// </summary>
    public class DspGroupAwareMeterAssignerFunction : GroupAwareMeterAssignerFunction
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource(nameof(DspGroupAwareMeterAssignerFunction), SourceLevels.Information);
        public DspGroupAwareMeterAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, ProcessingBlock parentProcessingBlock, MeterFormatBehaviour? formatBehaviour, int blockMeterIndex = 0, DisplayAs displayAs = DisplayAs.DisplayAsMeter)
            : base(name, regularity, regular, index, parentProcessingBlock, formatBehaviour, blockMeterIndex, displayAs)
        {
            // A parent without the interface is only traced, not rejected; the object is still
            // built, and GetSourceInfo later returns null for that parent.
            if (!(parentProcessingBlock is IProvidesDspMeters))
            {
                trace.TraceEvent(TraceEventType.Error, "ProcessingBlock {0} doesn't implement required interface.", parentProcessingBlock);
            }
        }

        /// <inheritdoc/>
        /// <returns></returns>
        /// <remarks>This asks any processing block which implements <see cref="IProvidesDspMeters"/>.GetMeterEntry(index), and uses the provided MeterEntry (or returns null if none)</remarks>
        protected override MeterPrepareEventArgs.SourceInfo GetSourceInfo(ProcessingBlock meterableProcessingBlock, int blockMeterIndex, int legNumberInBlock)
        {
            PriroraAssert.Assert(meterableProcessingBlock != null);
            MeterPrepareEventArgs.SourceInfo sourceInfo = null;
            
            if (meterableProcessingBlock is IProvidesDspMeters meterDspBlock)
            {
                var sourceMeter = meterDspBlock.GetMeterEntry(blockMeterIndex, legNumberInBlock);
                // A missing entry is traced and leaves the result null, so that block contributes
                // no meter.
                if (sourceMeter.HasValue)
                {
                    // BuildSourceInfo uses the block's single format component if it has one,
                    // otherwise the component at this leg, and falls back to format-unaware
                    // formatting.
                    sourceInfo = BuildSourceInfo(meterableProcessingBlock, sourceMeter.Value, legNumberInBlock);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, $"GetSourceInfo: Failed to get meter entry for index {blockMeterIndex} from block {meterDspBlock}");
                }
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, "GetSourceInfo: ProcessingBlock {0} doesn't implement required interface.", meterableProcessingBlock);
            }

            return sourceInfo;
        }
    }
}
