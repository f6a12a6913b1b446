using System.Diagnostics;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AssignerLib;
using PRIRORA.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// A class representing the Enhancer's LF Amount Knob function.
    /// </summary>
    internal class EnhancerLfAmountFunction : RealGenericFunction
    {
        /// <summary>
        /// Enhancer DSP that receives this knob's value; held so UpdateHardware can push changes to
        /// it.
        /// </summary>
        private PRIRORA.AudioServer.AudioUtilsLib.EnhancerProcessingBlock enhancerDsp;

        /// <summary>
        /// Constructs an EnhancerLfAmountFunction.
        /// </summary>
        /// <param name="genericFunctionIdentifier">The generic function identifier.</param>
        /// <param name="assignableFunctionIndex">The assignable function index.</param>
        /// <param name="functionDataRegion">The function data region.</param>
        /// <param name="pageIndex">The page index.</param>
        /// <param name="dsp">The Enhancer DSP.</param>
        public EnhancerLfAmountFunction(string genericFunctionIdentifier, int assignableFunctionIndex, AssignerRegularity functionDataRegion, int pageIndex, PRIRORA.AudioServer.AudioUtilsLib.EnhancerProcessingBlock dsp) : 
            base(initialValue, 0, 100, double.NaN, double.NaN, false)
        {
            // Must be set before SetFunctions, because the storage and grouping created there may
            // drive UpdateHardware, which reads this field.
            enhancerDsp = dsp;

            // Knob shown as a percentage on a linear scale over the 0 to 100 range given to the
            // base; snapshots and grouping store offsets against the DSP's AutoSection.
            SetFunctions(
                new KnobGenericAssignerFunction(
                    genericFunctionIdentifier,
                    functionDataRegion, assignableFunctionIndex,
                    pageIndex,
                    DisplayAs.DisplayAsPercent,
                    new [] { "LFAm", "LF Amnt", "LF Amount" },
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1, DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Independent, false,
                    false,
                    1),
                new OffsetRealSnapshotStorageGenericStorage(this, dsp.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null) );
        }

        /// <summary>
        /// The initial value.
        /// </summary>
        private static RealValueEventArgs initialValue = new RealValueEventArgs(0); 

        /// <summary>
        /// Updates the Enhancer DSP with the current value.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Verbose trace only; the value itself is read by the DSP from this function.
            PRIRORA.AudioServer.AudioUtilsLib.EnhancerProcessingBlock.traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                           "EnhancerLfAmountFunction: Update Hardware called with value {0}",
                                           CurrentRealValue);
            // LF amount changes are applied through a different DSP call from the HF knob.
            enhancerDsp.UpdateLfAmount();
        }
    }
}
