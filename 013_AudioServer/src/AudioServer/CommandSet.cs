/*
 * Holds a real-valued knob setting between 0.01 and 10.0, defaulting to 0.15, and forwards it to
 * the StreamEventArgs block that owns it. The constructor connects the value to three parts: a
 * knob assigner that shows it as a frequency on a logarithmic scale, snapshot storage, and
 * master/slave grouping. The storage and grouping both work by factor rather than by offset. When
 * the base class asks for a hardware update, the value is traced and the owner's AttachToolbox
 * copies it into the DSP process as LfoDelta, with no scaling.
 */
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.Utils;


namespace AudioServer
{
    class CommandSet : RealGenericFunction
    {
        /// <summary>
        /// Static readonly, so every instance starts from this one shared object. 0.15 lies inside
        /// the 0.01 to 10.0 bounds passed to the base.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.15);

        private readonly StreamEventArgs processingBlock;

        public CommandSet(string name, int index, AssignerRegularity regularity, int offset,
                          StreamEventArgs owner)
            : base(defaultValue,
                   0.01, 10.0, //min and max
                   double.NaN, //supply track assigner limits
                   double.NaN, //supply track assigner limits
                   false)
        {
            // Kept only so UpdateHardware can reach the block that owns the DSP process.
            processingBlock = owner;

            SetFunctions(
                        new KnobGenericAssignerFunction(name,
                                                        regularity,
                                                        index,
                                                        offset,
                                                        DisplayAs.DisplayAsFreq,
                                                        StandardLegends.ModRateLegends,
                                                        this,
                                                        false,
                                                        ScaleType.Logarithmic,
                                                        double.NaN,
                                                        double.NaN, 
                                                        1, 
                                                        DisplayUnits.DisplayUnitsUnknown,
                                                        KnobGenericAssignerFunction.LinkBehaviour.Auto,
                          false,
                          false,
                          1),
                        new FactorRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                        new FactorRelativeMasterSlaveGenericGrouping(this)
                        );
        }

        /// <summary>
        /// The owner reads CurrentRealValue itself, so this method only logs and triggers.
        /// AttachToolbox writes nothing while the owner has no process allocated.
        /// </summary>
        protected override void UpdateHardware()
        {
            StreamEventArgs.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "FlangerPanningModRateFunction: Update Hardware called with value {0}", CurrentRealValue);
            processingBlock.AttachToolbox();
        }
    }
}
