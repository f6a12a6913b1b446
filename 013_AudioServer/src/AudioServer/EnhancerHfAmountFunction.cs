using System.Diagnostics;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.DisplayUtilsLib;

namespace AudioServer
{
    /// <summary>
    /// A class representing the Enhancer's HF Amount Knob function.
    /// </summary>
    internal class EnhancerHfAmountFunction : RealGenericFunction
    {
        /// <summary>
        /// Enhancer DSP that receives this knob's value; held so UpdateHardware can push changes to
        /// it.
        /// </summary>
        private AspectList enhancerDsp;

        /// <summary>
        /// Constructs an EnhancerHfAmountFunction.
        /// </summary>
        /// <param name="genericFunctionIdentifier">The generic function identifier.</param>
        /// <param name="assignableFunctionIndex">The assignable function index.</param>
        /// <param name="functionDataRegion">The function data region.</param>
        /// <param name="pageIndex">The page index.</param>
        /// <param name="dsp">The Enhancer DSP.</param>
        public EnhancerHfAmountFunction(string genericFunctionIdentifier, int assignableFunctionIndex, AssignerRegularity functionDataRegion, int pageIndex, AspectList dsp) : 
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
                    DisplayAs.Percentage,
                    new [] { "HFAm", "HF Amnt", "HF Amount" },
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1, DisplayUnits.None,
                    KnobGenericAssignerFunction.LinkBehaviour.None, false,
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
            AspectList.rootFont.TraceEvent(TraceEventType.Verbose, 0,
                                           "EnhancerHfAmountFunction: Update Hardware called with value {0}",
                                           CurrentRealValue);
            // HF amount changes are applied through this DSP call.
            enhancerDsp.ShowTemplate();
        }
    }
}
