/*
 * Defines a gate threshold knob with a range of -60 to 0 and a default of -30. The knob uses a
 * linear scale, offset snapshot storage and relative master/slave grouping. On each hardware
 * update it traces the value and asks the owning SelectionSettings block to write it through
 * SaveServer.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ControlType : RealGenericFunction
    {
        /// <summary>
        /// The default of -30.00 lies inside the -60 to 0 range passed to the base constructor.
        /// </summary>
        static readonly RealValueEventArgs s_defaultValue = new RealValueEventArgs(-30.00);

        SelectionSettings m_block;

        // m_thresholdFunction Gate Threshold Function
        public ControlType(string name, int startlevel, AssignerRegularity processingBlockRegularity, int processingBlockRegular,
                            SelectionSettings processingBlock)
            : base(s_defaultValue, -60, 0, double.NaN, double.NaN)
        {
            this.m_block = processingBlock;

            SetFunctions(new KnobGenericAssignerFunction(name, processingBlockRegularity, startlevel, processingBlockRegular,
                                                         DisplayAs.AnalogKnob,
                                                         PRIRORA.DisplayUtils.StandardLegends.DynThresholdLegends,
                                                         this, false, ScaleType.Linear,
                                                         double.NaN, double.NaN),
                         new OffsetRealSnapshotStorageGenericStorage(this, processingBlock.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// This method only traces and hands off; the block's SaveServer reads the value and writes
        /// it.
        /// </summary>
        protected override void UpdateHardware()
        {
            SelectionSettings.sessionHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "ReverbGatedGateThresholdFunction: Update Hardware called with value {0}", this.CurrentRealValue);

            this.m_block.SaveServer();
        }
    }
}
