/*
 * A meter assigner that serves one leg per block and can attach formatting to the meter source it
 * reports. GetSourceInfo accepts only leg 0: it takes the base class's source info and, when
 * FormatComponent is set, rebuilds it with the same meter entry plus the component's formatting
 * info.
 */
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;

namespace AudioServer
{
    class SingleSlaveGroupAwareMeterAssignerFunction : SolutionList
    {
        private static readonly SeverityTraceSource TraceStream = new SeverityTraceSource("SingleSlaveGroupAwareMeterAssignerFunction",
            SourceLevels.Information);
        /// <summary>
        /// Backs FormatComponent; null means no formatting is added to the source info.
        /// </summary>
        private FormatComponent _formatComponent;

        #region Constructors

        /// <summary>
        /// Meter for one leg of the block (the callers' form, which no file held). The
        /// grouping-aware function passed is the block's own, which the base reads from the block.
        /// </summary>
        public SingleSlaveGroupAwareMeterAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, BitmapSettings block,
            ProcessingBlockGroupingAwareFunction groupingAwareFunction, int meterIndex)
            : base(name, regularity, regular, index, block, null, meterIndex)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read on every GetSourceInfo call, so a newly set value is used the next time source info
        /// is requested.
        /// </summary>
        public FormatComponent FormatComponent
        {
            get => _formatComponent;
            set => _formatComponent = value;
        }

        #endregion

        #region Overrides

        protected override MeterPrepareEventArgs.SourceInfo GetSourceInfo(ProcessingBlock meterableProcessingBlock,
            int blockMeterIndex, int legNumberInBlock)
        {
            MeterPrepareEventArgs.SourceInfo sourceInfo = null;
            // Any leg other than 0 is logged as an error and yields null; for example, leg 1 never
            // reaches the base class.
            if (legNumberInBlock != 0)
            {
                TraceStream.TraceEvent(TraceEventType.Error,
                    $"{nameof(GetSourceInfo)} given unsupported leg number {legNumberInBlock}");
            }
            else
            {
                var basicSourceInfo = base.GetSourceInfo(meterableProcessingBlock, blockMeterIndex, legNumberInBlock);
                var formattingInfo = FormatComponent;

                // When either the formatting or the base info is null, the base result passes
                // through unchanged, so a null base result stays null.
                sourceInfo = formattingInfo is null || basicSourceInfo is null
                    ? basicSourceInfo
                    : new MeterPrepareEventArgs.SourceInfo(basicSourceInfo.MeterEntry, formattingInfo.ToMeterSourceFormattingInfo());
            }

            return sourceInfo;
        }
        #endregion
    }
}
