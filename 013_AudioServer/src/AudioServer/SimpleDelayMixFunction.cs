/*
 * Holds the mix value of a SimpleDelayBlock, with a default of 100, and passes each change to the
 * block's UpdateMix. UpdateMix divides the value by 100 and also rewrites the dezip coefficient. A
 * percent knob, offset snapshot storage and offset grouping are attached through SetFunctions.
 */
using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    /// <summary>
    /// GenericFunction for controlling the mix in a SimpleDelayBlock.
    /// </summary>
    internal class SimpleDelayMixFunction : RealGenericFunction
    {
        /// <summary>
        /// This is set once in the constructor and used only by UpdateHardware.
        /// </summary>
        private SimpleDelayBlock simpleDelayBlock;

        /// <summary>
        /// The arguments 0.0 and 100.0 correspond to mix values of 0.0 and 1.0 once UpdateMix
        /// scales them.
        /// </summary>
        public SimpleDelayMixFunction(string name,
                                int number,
                                AssignerRegularity regularity,
                                int subIndex,
                                SimpleDelayBlock block)
            : base(defaultValue, 0.0, 100.0, Double.NaN, Double.NaN, false)    // overriding to zero gives "NaN" value in updateHardware()
        {
            simpleDelayBlock = block;

            SetFunctions(new KnobGenericAssignerFunction(name,
                                                        regularity,
                                                        number,
                                                        subIndex,
                                                        DisplayAs.DisplayAsPercent,
                                                        StandardLegends.FxMixLegends,
                                                        this,
                                                        false,
                                                        ScaleType.Linear,
                                                        Double.NaN,
                                                        Double.NaN,
                                                        1.0,
                                                        DisplayUnits.DisplayUnitsUnknown),
                         new OffsetRealSnapshotStorageGenericStorage(this, block.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// As a static field it is initialised before the constructor's base call reads it, even
        /// though it is declared later. A default of 100.0 becomes a mix of 1.0.
        /// </summary>
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100.0);

        /// <summary>
        ///		Update hardware
        /// </summary>
        protected override void UpdateHardware()
        {
            // Traces first, so the log shows the value even when UpdateMix skips writing because
            // the block holds no process.
            SimpleDelayBlock.traceSource.TraceEvent(TraceEventType.Verbose, 0, "SimpleDelayMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            simpleDelayBlock.UpdateMix();
        }
    }
}
