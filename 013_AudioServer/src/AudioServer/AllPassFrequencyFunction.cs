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
    /// A class to represent the Frequency function of an Allpass DSP function block.
    /// </summary>
    internal class AllPassFrequencyFunction : RealGenericFunction
    {
        /// <summary>
        /// Filter section that is told about changes in value and in flat state.
        /// </summary>
        private ViewCollection section;
        /// <summary>
        /// Unextended limits; values outside them mean the flat region when lowFlat or highFlat is
        /// set.
        /// </summary>
        private double minFrequency;
        private double maxFrequency;

        /// <summary>
        /// Initializes a new instance of the <see cref="AllPassFrequencyFunction" /> class.
        /// </summary>
        /// <param name="genericFunctionIdentifier">The identifier.</param>
        /// <param name="functionDataRegion">The function data region.</param>
        /// <param name="assignableFunctionIndex">Index of the assignable function.</param>
        /// <param name="pageIndex">The page index.</param>
        /// <param name="legendSuffix">The text added to the legends.</param>
        /// <param name="initialValue">The initial value.</param>
        /// <param name="minFreq">The minimum frequency.</param>
        /// <param name="maxFreq">The maximum frequency.</param>
        /// <param name="filterSection">The filter section.</param>
        /// <param name="lowFlat">if set to <c>true</c> the range extends below the minimum frequency.</param>
        /// <param name="highFlat">if set to <c>true</c> the range extends above the maximum frequency.</param>
        /// <param name="sensitivity">The knob sensitivity.</param>
        public AllPassFrequencyFunction(string genericFunctionIdentifier,
                                    AssignerRegularity functionDataRegion,
                                    int assignableFunctionIndex,
                                    int pageIndex,
                                    string legendSuffix,
                                    RealValueEventArgs initialValue,
                                    double minFreq,
                                    double maxFreq,
                                    ViewCollection filterSection,
                                    bool lowFlat,
                                    bool highFlat,
                                    double sensitivity=1) : 
            base(initialValue, 
                lowFlat ? ProcessingBlockUtils.GetLowFlatFreq(minFreq) : minFreq, 
                highFlat ? ProcessingBlockUtils.GetHighFlatFreq(maxFreq) : maxFreq,
                lowFlat ? minFreq : double.NaN,
                highFlat ? maxFreq : double.NaN,
                false)
        {
            // Kept apart from the base range, which may have been widened by GetLowFlatFreq or
            // GetHighFlatFreq.
            minFrequency = minFreq;
            maxFrequency = maxFreq;

            // A null or empty suffix gives the plain "Freq" legend; any other suffix takes
            // formatted legends from the shared cache.
            var displayLegends = string.IsNullOrEmpty(legendSuffix) ? defaultLegends : legendCache.GetLegends(legendSuffix);

            // Logarithmic scale suits frequency; snapshots and grouping store the value as a
            // factor, not an offset.
            SetFunctions(
                new KnobGenericAssignerFunction(
                    genericFunctionIdentifier, 
                    functionDataRegion,
                    assignableFunctionIndex,
                    pageIndex,
                    DisplayAs.Frequency,
                    displayLegends,
                    this,
                    false,
                    ScaleType.Logarithmic,
                    double.NaN, double.NaN,
                    sensitivity,
                    DisplayUnits.None,
                    KnobGenericAssignerFunction.LinkBehaviour.None, false,
                    false,
                    1),
                new FactorRealSnapshotStorageGenericStorage(this, filterSection.ConnectFunction.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this, null) );

            // Must be assigned before UpdateFlatState, which dereferences section.
            section = filterSection;
            // Brings the section's flat state into line with the initial value.
            UpdateFlatState(false);
        }

        private static readonly string[] defaultLegends = { "Freq" };
        private static readonly FormattedLegendCache legendCache = new FormattedLegendCache("Freq", "Freq{0}", "Freq {0}");

        /// <summary>
        /// The section is only told when the out-of-range state differs from what it holds. For
        /// example, with a 20 Hz minimum, a value of 15 Hz sets the flat state on.
        /// </summary>
        private void UpdateFlatState(bool force)
        {
            var outOfRange = CurrentRealValue.RealValue < minFrequency || CurrentRealValue.RealValue > maxFrequency;
            if (outOfRange != section.ProcessSymbol())
            {
                section.ResolveTreeNode(outOfRange, force);
            }
        }

        /// <summary>
        /// Updates the filter section with the current value.
        /// </summary>
        protected override void UpdateHardware()
        {
            UpdateFlatState(false);
            section.OrderDevice();
        }
    }
}
