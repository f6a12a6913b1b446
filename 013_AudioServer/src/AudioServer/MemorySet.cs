/*
 * Defines the mix knob for BuilderTable, with a range of 0 to 100 and a default of 100. It uses a
 * linear scale, offset snapshot storage and relative master/slave grouping. On each hardware
 * update it traces the value and calls the block's AttachDirectory, which divides the value by 100
 * before writing it to the DSP.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class MemorySet : RealGenericFunction
    {
        /// <summary>
        /// The default of 100.0 is the top of the range, which AttachDirectory writes to the DSP as
        /// 1.0.
        /// </summary>
        static readonly RealValueEventArgs s_defaultValue = new RealValueEventArgs(100.0);

        BuilderTable m_block;

        public MemorySet(string name, int startLevel, AssignerRegularity regularity, int regular, 
                             BuilderTable processingBlock)
            : base(s_defaultValue, 0.0, 100.0, double.NaN, double.NaN)
        {
            this.m_block = processingBlock;

            SetFunctions( new KnobGenericAssignerFunction(name, regularity, startLevel, regular,
                                                          DisplayAs.AnalogKnob,
                                                          PRIRORA.DisplayUtils.StandardLegends.FxMixLegends,
                                                          this/*hostFunction*/, false/*revers*/,ScaleType.Linear, 
                                                          double.NaN, 
                                                          double.NaN),
                                                          new OffsetRealSnapshotStorageGenericStorage(this, processingBlock.AutoSection), 
                                                          new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            BuilderTable.sessionHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "ListenMicCompMixFunction: Update Hardware called with value {0}", this.CurrentRealValue);

           // AttachDirectory skips the write while the block holds no DSP object, so an update at
           // that time is lost.
           this.m_block.AttachDirectory();
        }
    }
}
