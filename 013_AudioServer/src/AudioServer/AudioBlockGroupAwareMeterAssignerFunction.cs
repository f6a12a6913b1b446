namespace AudioServer
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Group-aware meter assigner function that meters the DSP block of a ControlInfo.
    /// </summary>
    internal class AudioBlockGroupAwareMeterAssignerFunction : GroupAwareMeterAssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AudioBlockGroupAwareMeterAssignerFunction"/> class.
        /// </summary>
        /// <param name="str">The function name.</param>
        /// <param name="factoryRegularity">The assigner regularity.</param>
        /// <param name="factoryCurrent">The assigner current.</param>
        /// <param name="funcIndex">The funcIndex of the assigner function.</param>
        /// <param name="meterableControlInfo">The control info that is metered.</param>
        /// <param name="meterFormatBehaviour">The meter format behaviour.</param>
        /// <param name="dspOffset">The DSP offset.</param>
        /// <param name="displayAs">The display as for the assigner function.</param>
        public AudioBlockGroupAwareMeterAssignerFunction(
            string str,
            AssignerRegularity factoryRegularity,
            int factoryCurrent,
            int funcIndex,
            BitmapSettings meterableControlInfo,
            MeterFormatBehaviour? meterFormatBehaviour = null,
            int dspOffset = 0,
            DisplayAs displayAs = DisplayAs.DisplayAsMeter)
            : base(str, factoryRegularity, factoryCurrent, funcIndex, meterableControlInfo, meterFormatBehaviour, dspOffset, displayAs)
        {
        }

        /// <summary>
        /// Severity trace source
        /// </summary>
        private static readonly SeverityTraceSource Severity = new SeverityTraceSource("AudioBlockGroupAwareMeterAssignerFunction");

        /// <summary>
        /// Gets the source info of a ProcessingBlock leg
        /// </summary>
        /// <param name="meterableProcessingBlock">The ProcessingBlock</param>
        /// <param name="blockMeterIndex">The index of the meter in the DSP block</param>
        /// <param name="legNumberInBlock">The leg number.</param>
        /// <returns>The source info</returns>
        protected override MeterPrepareEventArgs.SourceInfo GetSourceInfo(ProcessingBlock meterableProcessingBlock, int blockMeterIndex, int legNumberInBlock)
        {
            // A null block breaks the contract; the assert catches it in debug builds.
            PriroraAssert.Assert(meterableProcessingBlock != null);

            // Null is returned for every unsupported case, and the error is traced first.
            MeterPrepareEventArgs.SourceInfo sourceInfo = null;
            BitmapSettings controlInfo = meterableProcessingBlock as BitmapSettings;
            if (controlInfo == null)
            {
                Severity.TraceEvent(TraceEventType.Error, "GetSourceInfo given unsupported ProcessingBlock {0}", meterableProcessingBlock);
                return sourceInfo;
            }

            // These blocks expose meters only on leg 0; any other leg is rejected.
            if (legNumberInBlock != 0)
            {
                Severity.TraceEvent(TraceEventType.Error, $"GetSourceInfo given unsupported leg {legNumberInBlock} for block {meterableProcessingBlock}");
                return sourceInfo;
            }

            IMeteredProcessBlock meteredProcessBlock = controlInfo.UnregisterAssembly;
            // A block with no exposed processing block yields a null source info and no error is
            // traced.
            if (meteredProcessBlock != null)
            {
                IReadOnlyList<MeterID> meterIds = meteredProcessBlock.MeterIDList;
                // The meter index must be within the DSP block's meter list, otherwise the lookup
                // would be out of range.
                if (blockMeterIndex >= meterIds.Count)
                {
                    Severity.TraceEvent(TraceEventType.Error, 0, "GetSourceInfo called for dspBlockMeterIndex {0} but DSP has only {1} meter(s)", blockMeterIndex, meterIds.Count);
                    return sourceInfo;
                }

                MeterID meterId = meterIds[blockMeterIndex];
                // The meter type is narrowed to short as MeterEntry needs; the third argument is
                // always zero here.
                MeterEntry selectorUpdate = new MeterEntry((short)meterId.MeterType, meterId.MeterNum, 0);
                sourceInfo = GroupAwareMeterAssignerFunction.BuildSourceInfo(controlInfo, selectorUpdate, legNumberInBlock);
            }

            return sourceInfo;
        }
    }
}
