/*
 * Holds a real-valued pan-depth setting from 0 to 100, defaulting to 80, and forwards it to the
 * owning StreamEventArgs block. The constructor registers a knob assigner with its own local
 * legends, shown as a percent on a linear scale. Snapshot storage and master/slave grouping both
 * work by offset. On a hardware update the value is traced and the owner's UnregisterSelection
 * writes value / 100 into the DSP process as LfoDepthPanning. For example, the default 80 becomes
 * 0.8 and 25 becomes 0.25.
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
    class FlangerPanningPanDepthFunction : RealGenericFunction
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(80);
        /// <summary>
        /// Passed to the knob assigner in place of a shared StandardLegends set. The three strings
        /// grow in length from "PnDp" to "Pan Depth".
        /// </summary>
        private static readonly string[] legends = new string[] { "PnDp", "PanDepth", "Pan Depth" };

        private readonly StreamEventArgs processingBlock;

        public FlangerPanningPanDepthFunction(string name, int index, AssignerRegularity regularity, int offset,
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
                                                        legends,
                                                        this,
                                                        false,
                                                        ScaleType.Linear,
                                                        double.NaN,
                                                        double.NaN, 
                                                        1, 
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
        /// Logs and delegates. The owner re-reads the value under its lock and writes nothing if no
        /// process is allocated.
        /// </summary>
        protected override void UpdateHardware()
        {
            StreamEventArgs.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "FlangerPanningPanDepthFunction: Update Hardware called with value {0}", CurrentRealValue);
            processingBlock.UnregisterSelection();
        }
    }
}
