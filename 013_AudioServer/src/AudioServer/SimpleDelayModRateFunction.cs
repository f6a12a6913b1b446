/*
 * Holds the modulation rate of a SimpleDelayBlock, with a default of 0.1, and passes changes to
 * UpdateModRate, which divides the value by the sample rate. Unlike the mix and feedback
 * functions, it uses plain SnapshotStorageGenericStorage with a null third argument and a
 * LinkToMasterSlaveGenericGrouping.
 */
using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    /// <summary>
    /// GenericFunction for controlling the modrate parameter in a SimpleDelayBlock.
    /// </summary>
    internal class SimpleDelayModRateFunction : RealGenericFunction
    {
        private readonly SimpleDelayBlock simpleDelayBlock;

        /// <summary>
        /// With the arguments 0.01 and 10.0, the per-sample step at 48000 runs from about
        /// 0.000000208 to 0.000208.
        /// </summary>
        public SimpleDelayModRateFunction(string name,
                              int number,
                              AssignerRegularity regularity,
                              int subIndex,
                              SimpleDelayBlock block)
            : base(defaultValue, 0.01, 10.0, Double.NaN, Double.NaN, false)		// overriding to zero gives "NaN" value in UpdateHardware()
        {
            simpleDelayBlock = block;

            SetFunctions(new KnobGenericAssignerFunction(name,
                                 regularity,
                                 number,
                                 subIndex,
                                 DisplayAs.DisplayAsFreq,
                                 StandardLegends.ModRateLegends,
                                 this,
                                 false,
                                 ScaleType.Logarithmic,
                                 Double.NaN,
                                 Double.NaN,
                                 0.4,
                                 DisplayUnits.DisplayUnitsUnknown),
               new SnapshotStorageGenericStorage(this, block.AutoSection, null),
               new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// This static field is initialised before any instance exists, and 0.1 at 48000 gives a
        /// step of about 0.00000208.
        /// </summary>
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.1);

        protected override void UpdateHardware()
        {
            // Logs the value and then delegates, and nothing is written until the block holds a
            // process.
            SimpleDelayBlock.traceSource.TraceEvent(TraceEventType.Verbose, 0, "SimpleDelayModRateFunction: Update Hardware called with value {0}", CurrentRealValue);
            simpleDelayBlock.UpdateModRate();
        }
    }
}
