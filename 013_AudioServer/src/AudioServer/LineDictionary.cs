/*
 * Defines a per-band release knob for a multi-band compressor, with a range of 1 to 2000 and a
 * default of 100. It uses a logarithmic scale, offset snapshot storage and relative master/slave
 * grouping. The band index is stored at construction and passed back to the owning ToolboxStream
 * on every hardware update, so one block can serve several band instances.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class LineDictionary : RealGenericFunction
    {
        static readonly RealValueEventArgs s_defaultValue = new RealValueEventArgs(100.0);

        ToolboxStream m_block;
        /// <summary>
        /// Identifies which band this instance controls; it is passed unchanged to OrderCondition.
        /// </summary>
        int m_band;

        // Multi-Band Comp Release Function
        public LineDictionary(string name, int startLevel, AssignerRegularity processingBlockRegularity, int processingBlockRegular,
                              int band, ToolboxStream processingBlock)
            : base(s_defaultValue, 1.0, 2000.0, double.NaN, double.NaN)
        {
            this.m_block = processingBlock;
            this.m_band = band;

            // The logarithmic scale suits the wide 1 to 2000 range.
            SetFunctions(new KnobGenericAssignerFunction(name, processingBlockRegularity, startLevel, processingBlockRegular,
                                                         DisplayAs.AnalogKnob,
                                                         PRIRORA.DisplayUtils.StandardLegends.DynReleaseLegends,
                                                         this, false, ScaleType.Logarithmic,
                                                         double.NaN, double.NaN),
                         new OffsetRealSnapshotStorageGenericStorage(this, processingBlock.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            ToolboxStream.sessionHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "MultiBandCompReleaseFunction: UpdateHardware(m_band={0}) called with value {1}", this.m_band, this.CurrentRealValue);

            this.m_block.OrderCondition(this.m_band);
        }
    }
}
