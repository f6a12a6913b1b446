/*
 * Holds the feedback value of a SimpleDelayBlock and passes every change to the block's
 * UpdateFeedback, which divides the value by 100 before writing it to the DSP process. The knob,
 * the offset snapshot storage and the offset grouping are all bound to this function through
 * SetFunctions.
 */
using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    /// <summary>
    ///   GenericFunction for controlling the feedback parameter in a SimpleDelayBlock.
    /// </summary>
    internal class SimpleDelayFeedbackFunction :
        RealGenericFunction
    {
        readonly SimpleDelayBlock simpleDelayBlock;

        /// <summary>
        /// The default of 0.0 gives zero feedback once UpdateFeedback scales it, and -99.9 and 99.9
        /// map there to -0.999 and 0.999.
        /// </summary>
        public SimpleDelayFeedbackFunction(string name,
                                int number,
                                AssignerRegularity regularity,
                                int subIndex,
                                SimpleDelayBlock block)
            : base(defaultValue, -99.9, 99.9, Double.NaN, Double.NaN, false)    // overriding to zero gives "NaN" value in updateHardware()
        {
            simpleDelayBlock = block;

            SetFunctions(new KnobGenericAssignerFunction(name,
                                                        regularity,
                                                        number,
                                                        subIndex,
                                                        DisplayAs.DisplayAsPercent,
                                                        StandardLegends.FeedbackLegends,
                                                        this,
                                                        false,
                                                        ScaleType.Linear,
                                                        -25.0,
                                                        25.0,
                                                        1.0,
                                                        DisplayUnits.DisplayUnitsUnknown),
                         new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// This is declared after the constructor, but as a static field it is initialised before
        /// any instance is built, so the base call already sees it.
        /// </summary>
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);

        protected override void UpdateHardware()
        {
            // Traces the value first and then delegates. The block reads CurrentRealValue itself
            // under its lock rather than receiving it as an argument.
            SimpleDelayBlock.traceSource.TraceEvent(TraceEventType.Verbose, 0, "SimpleDelayFeedbackFunction: Update Hardware called with value {0}", CurrentRealValue);
            simpleDelayBlock.UpdateFeedback();
        }
    }
}
