/*
 * Defines a gate release-time knob with a range of 50 to 500 and a default of 120. It uses a
 * linear scale, offset snapshot storage and relative master/slave grouping. Each hardware update
 * is traced and then passed on to the owning SelectionSettings block through DisableEmulator,
 * which does the writing.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DirectoryQueue : RealGenericFunction
    {
        /// <summary>
        /// The default of 120.0 lies within the 50 to 500 range given to the base constructor.
        /// </summary>
        static readonly RealValueEventArgs s_defaultValue = new RealValueEventArgs(120.0);

        SelectionSettings m_block;

        // m_releaseFunction Gate Release Time Function
        public DirectoryQueue(string name, int startlevel, AssignerRegularity processingBlockRegularity, int processingBlockRegular,
                               SelectionSettings processingBlock)
            : base(s_defaultValue, 50, 500, double.NaN, double.NaN)
        {
            this.m_block = processingBlock;

            SetFunctions(new KnobGenericAssignerFunction(name, processingBlockRegularity, startlevel, processingBlockRegular,
                                                         DisplayAs.AnalogKnob,
                                                         PRIRORA.DisplayUtils.StandardLegends.DynReleaseLegends,
                                                         this, false, ScaleType.Linear,
                                                         double.NaN, double.NaN),
                         new OffsetRealSnapshotStorageGenericStorage(this, processingBlock.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// The trace text names the function, so the source of each call is clear in the shared
        /// SelectionSettings trace source.
        /// </summary>
        protected override void UpdateHardware()
        {
            SelectionSettings.sessionHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "ReverbGatedGateReleaseTimeFunction: Update Hardware called with value {0}", this.CurrentRealValue);

            this.m_block.DisableEmulator();
        }
    }
}
