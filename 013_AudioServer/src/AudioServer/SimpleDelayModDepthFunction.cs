using System;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    /// <summary>
    /// GenericFunction for controlling the moddepth parameter in a SimpleDelayBlock
    /// (SimpleDelayBlock names it and no file holds it). Depth in percent, 0 to 100,
    /// default 0 as the multi-tap delay's depth (ClientStack); UpdateModDepth scales it for the DSP.
    /// </summary>
    internal class SimpleDelayModDepthFunction : RealGenericFunction
    {
        private readonly SimpleDelayBlock simpleDelayBlock;

        public SimpleDelayModDepthFunction(string name,
                              int number,
                              AssignerRegularity regularity,
                              int subIndex,
                              SimpleDelayBlock block)
            : base(defaultValue, 0.0, 100.0, Double.NaN, Double.NaN, false)
        {
            simpleDelayBlock = block;

            SetFunctions(new KnobGenericAssignerFunction(name,
                                 regularity,
                                 number,
                                 subIndex,
                                 DisplayAs.DisplayAsPercent,
                                 StandardLegends.ModDepthLegends,
                                 this,
                                 false),
               new SnapshotStorageGenericStorage(this, block.AutoSection, null),
               new LinkToMasterSlaveGenericGrouping(this));
        }

        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);

        protected override void UpdateHardware()
        {
            SimpleDelayBlock.traceSource.TraceEvent(TraceEventType.Verbose, 0, "SimpleDelayModDepthFunction: Update Hardware called with value {0}", CurrentRealValue);
            simpleDelayBlock.UpdateModDepth();
        }
    }
}
