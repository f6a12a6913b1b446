using System;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.Common.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib.Helpers;

namespace AudioServer
{
    /// <summary>
    /// A class to represent the Gain function of a DSP function block.
    /// </summary>
    internal class FiltEQGainFunction : RealGenericFunction
    {
        /// <summary>
        /// Filter section that recalculates when the gain changes.
        /// </summary>
        private ViewCollection section;

        private static readonly string[] defaultLegends = new [] { "Gain" };
        private static readonly FormattedLegendCache legendCache = new FormattedLegendCache("Gain", "Gain {0}");

        /// <summary>
        /// Initializes a new instance of the <see cref="FiltEQGainFunction" /> class.
        /// </summary>
        /// <param name="genericFunctionIdentifier">The identifier.</param>
        /// <param name="functionDataRegion">The function data region.</param>
        /// <param name="assignableFunctionIndex">Index of the assignable function.</param>
        /// <param name="pageIndex">The page index.</param>
        /// <param name="legendSuffix">The text added to the legends.</param>
        /// <param name="initialValue">The initial value.</param>
        /// <param name="filterSection">The filter section.</param>
        public FiltEQGainFunction(string genericFunctionIdentifier,
                            AssignerRegularity functionDataRegion,
                            int assignableFunctionIndex,
                            int pageIndex,
                            string legendSuffix,
                            RealValueEventArgs initialValue,
                            ViewCollection filterSection) : 
            base(initialValue, -20, 20, double.NaN, double.NaN, false)
        {
            // A null or empty suffix gives the plain "Gain" legend; any other suffix uses the
            // "Gain {0}" form.
            var displayLegends = string.IsNullOrEmpty(legendSuffix) ? defaultLegends : legendCache.GetLegends(legendSuffix);

            // Linear scale; the -20 to 20 range is set by the base constructor and can be narrowed
            // later through SetLimits.
            SetFunctions(
                new KnobGenericAssignerFunction(
                    genericFunctionIdentifier,
                    functionDataRegion,
                    assignableFunctionIndex,
                    pageIndex,
                    DisplayAs.RotaryPot,
                    displayLegends,
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN, double.NaN,
                    1,
                    DisplayUnits.None,
                    KnobGenericAssignerFunction.LinkBehaviour.None, false,
                    false,
                    1),
                new OffsetRealSnapshotStorageGenericStorage(this, filterSection.ConnectFunction.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this, null) );

            section = filterSection;
        }

        /// <summary>
        /// Changes the range of the whole group, not only this function.
        /// </summary>
        internal void SetLimits(double min, double max)
        {
            SetGroupedMinMax(min, max);
        }


        /// <summary>
        /// Updates the filter section with the current value.
        /// </summary>
        protected override void UpdateHardware()
        {
            section.OrderDevice();
        }
    }
}
