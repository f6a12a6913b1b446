/*
 * Holds a real-valued mix setting from 0 to 100, defaulting to 100, and forwards it to the owning
 * StreamEventArgs block. The constructor registers a knob assigner that displays the value as a
 * percent on a linear scale with the shared effect-mix legends. Snapshot storage and master/slave
 * grouping both work by offset. On a hardware update the value is traced and the owner's
 * RebuildPartition writes value / 100 into the DSP process as Mix. For example, the default 100
 * becomes 1.0 and a setting of 50 becomes 0.5.
 */
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.Utils;
using PRIRORA.UtilsLib.Maths;

namespace AudioServer
{
    class FlangerPanningMixFunction : RealGenericFunction
    {
        /// <summary>
        /// The default sits at the top of the 0 to 100 range, so a fresh block starts at a DSP Mix
        /// of 1.0.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);

        private readonly StreamEventArgs processingBlock;

        public FlangerPanningMixFunction(string name, int index, AssignerRegularity regularity, int offset,
                             StreamEventArgs owner)
            : base(defaultValue,
                   0, 100, //min and max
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
                                                        DisplayAs.DisplayAsPercent,
                                                        StandardLegends.FxMixLegends,
                                                        this,
                                                        false,
                                                        ScaleType.Linear,
                                                        double.NaN, //supply track min
                                                        double.NaN, //supply track max
                                                        1, //supply track coarse value
                                                        DisplayUnits.DisplayUnitsUnknown,
                                                        KnobGenericAssignerFunction.LinkBehaviour.Auto,
                          false,
                          false,
                          1),
                        new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                        new OffsetRelativeMasterSlaveGenericGrouping(this)
                        );
        }

        /// <summary>
        /// Logs and delegates. RebuildPartition does the division and skips the write when the
        /// owner has no process.
        /// </summary>
        protected override void UpdateHardware()
        {
            StreamEventArgs.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "FlangerPanningMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            processingBlock.RebuildPartition();
        }
    }
}
