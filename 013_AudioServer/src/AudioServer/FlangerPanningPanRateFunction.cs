/*
 * Holds a real-valued pan-rate setting from 0.01 to 10.0, defaulting to 0.08, and forwards it to
 * the owning StreamEventArgs block. The constructor registers a knob assigner with local legends,
 * displayed as a frequency on a logarithmic scale. Its snapshot storage and master/slave grouping
 * work by factor rather than offset. On a hardware update the value is traced and the owner's
 * ReplaceFile casts it to float and writes it unscaled as LfoDeltaPanning. For example, the
 * default 0.08 is written as 0.08f.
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
    class FlangerPanningPanRateFunction : RealGenericFunction
    {
        /// <summary>
        /// Lies inside the 0.01 to 10.0 bounds. The lower bound is above zero, which a logarithmic
        /// knob scale needs.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.08);
        /// <summary>
        /// Two legend strings, passed to the knob assigner instead of a shared StandardLegends set.
        /// </summary>
        private static readonly string[] legends = new string[] { "PnRt", "Pan Rate" };

        private readonly StreamEventArgs processingBlock;

        public FlangerPanningPanRateFunction(string name, int index, AssignerRegularity regularity, int offset,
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
                                                        legends,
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
        /// Logs and delegates. ReplaceFile does the float cast and skips the write when no process
        /// is allocated.
        /// </summary>
        protected override void UpdateHardware()
        {
            StreamEventArgs.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "FlangerPanningPanRateFunction: Update Hardware called with value {0}", CurrentRealValue);
            processingBlock.ReplaceFile();
        }
    }
}
