/*
 * Holds a real-valued knob setting from -90 to 90, defaulting to -70.8, and forwards it to the
 * owning StreamEventArgs block. The constructor registers a knob assigner that displays the value
 * as a percent on a linear scale with the shared feedback legends. It pairs this with snapshot
 * storage and master/slave grouping that both work by offset. On a hardware update the value is
 * traced and the owner's IncreaseProcess divides it by 100 and writes it as Feedback. For example,
 * the default -70.8 becomes -0.708, and the full range maps to -0.9 through 0.9.
 */
using System.Diagnostics;
using Faders=PRIRORA.DisplayUtils.StandardLegends;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.Utils;
using PRIRORA.UtilsLib.Maths;

namespace AudioServer
{
    class FlangerPanningFeedbackFunction : RealGenericFunction
    {
        /// <summary>
        /// A negative default is valid here because the lower bound given to the base is -90.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(-70.8);

        private readonly StreamEventArgs processingBlock;

        public FlangerPanningFeedbackFunction(string name, int index, AssignerRegularity regularity, int offset,
                              StreamEventArgs owner)
            : base(defaultValue,
                   -90, 90, //min and max
                   double.NaN, //supply track assigner limits
                   double.NaN, //supply track assigner limits
                   false)
        {
            // Used only by UpdateHardware to reach the DSP-owning block.
            processingBlock = owner;

            SetFunctions(
                        new KnobGenericAssignerFunction(name,
                                                        regularity,
                                                        index,
                                                        offset,
                                                        DisplayAs.DisplayAsPercent,
                                                        Faders.FeedbackLegends,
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
        /// Logs and delegates. The owner re-reads CurrentRealValue under its own lock and skips the
        /// write if no process is allocated.
        /// </summary>
        protected override void UpdateHardware()
        {
            StreamEventArgs.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "FlangerPanningFeedbackFunction: Update Hardware called with value {0}", CurrentRealValue);
            processingBlock.IncreaseProcess();
        }
    }
}
