/*
 * A shared integer knob function for the global VTL count, stored in the show file and exported
 * both as a count provider and as a clamp control. Its grouped range runs from the highest routed
 * VTL number up to the permitted maximum, and both reporters' change events refresh that range.
 * UpdateHardware announces the current value through CountChanged. While clamping is on, the value
 * is pinned to the maximum and input is read-only.
 */
namespace LiveAudioServer
{
    using PRIRORA.DanteBulkIO.Reporting;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.LiveDanteExpansion.DualDomain;
    using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;

    [Export]
    [Export(typeof(IProvidesLiveDanteExpansionVirtualTieLineCount))]
    [Export(typeof(IClampsLiveDanteExpansionVirtualTieLineCount))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MemoryInfoConditionInfo : IntRealGenericFunction, IProvidesLiveDanteExpansionVirtualTieLineCount, IClampsLiveDanteExpansionVirtualTieLineCount
    {
        readonly LdeMaxPermittedVtlsReporter maxVtlsReporter;
        readonly HighestRoutedLdeVtlNumberReporter highestRoutedVtlReporter;
        /// <summary>
        /// Cached bounds last sent to SetGroupedMinMax; they are compared with the reporters'
        /// values so the range is sent again only when a bound changes.
        /// </summary>
        uint groupedMin;
        uint groupedMax;
        /// <summary>
        /// True while the count is pinned to the maximum and input is read-only; starts false.
        /// </summary>
        bool clampedToMax;

        /// <summary>
        /// The base range is 0 to the maximum read at construction, and later changes to the
        /// maximum are applied through UpdateGroupedMinMax.
        /// </summary>
        [ImportingConstructor]
        private MemoryInfoConditionInfo(
            LdeMaxPermittedVtlsReporter maxReporter,
            HighestRoutedLdeVtlNumberReporter highestRoutedReporter)
            : base(new RealValueEventArgs(), 0,
            maxReporter.MaximumVtls, Double.NaN, Double.NaN)
        {
            this.maxVtlsReporter = maxReporter;
            this.highestRoutedVtlReporter = highestRoutedReporter;

            this.groupedMin = 0;
            this.groupedMax = maxReporter.MaximumVtls;

            this.SetFunctions(new KnobGenericAssignerFunction(
                functionId, DisplayAs.Text, names,
                this, false, ScaleType.Linear, Double.NaN, Double.NaN,
                1, DisplayUnits.Unitless,
                KnobGenericAssignerFunction.LinkBehaviour.None),
            new ShowfileStorageGenericStorage(this),
            new NoGenericGrouping(this));

            this.maxVtlsReporter.MaximumVtlsChanged +=
                this.OnMaximumVtlsChanged;
            this.highestRoutedVtlReporter.NumberOfHighestRoutedLdeVtlChanged +=
                this.OnHighestRoutedVtlChanged;
            // Forced, so the grouped range is applied once even if the cached bounds already
            // match; the minimum moves above 0 if a VTL is already routed.
            this.UpdateGroupedMinMax(true);
        }

        static readonly TraceSource trace = new SeverityTraceSource(
            "LiveAudioServer.IO.DanteExpansion.DanteExpansionVirtualTieLineCountIntGenericFunction",
            SourceLevels.Information);

        static readonly string[] names = new[] 
        { 
            "LDEC", "LDE VTL count", "Live Dante Expansion Virtual Tie Lines count"
        };

        static readonly FunctionId functionId = new FunctionId(
            "VirtualTieLinesCount", AssignerRegularity.GlobalConfiguration,
            1, 0);

        private void UpdateGroupedMinMax(bool force)
        {
            var numberOfHighestRoutedLdeVtl =
                this.highestRoutedVtlReporter.NumberOfHighestRoutedLdeVtl;
            // With nothing routed, the minimum falls back to 0; with highest routed 12 and maximum
            // 64, the grouped range becomes 12 to 64.
            var highestRouted = numberOfHighestRoutedLdeVtl.HasValue ?
                numberOfHighestRoutedLdeVtl.Value : (ushort)0;

            var maximumVtls = this.maxVtlsReporter.MaximumVtls;

            var changed = false;
            if (groupedMin != highestRouted)
            {
                this.groupedMin = highestRouted;
                changed = true;
            }

            if (groupedMax != maximumVtls)
            {
                this.groupedMax = maximumVtls;
                changed = true;
            }

            // Both bounds are compared before this check, so each one is cached even when only the
            // other changed; with force false and no change, SetGroupedMinMax is not called.
            if (!force && !changed)
                return;

            trace.TraceEvent(TraceEventType.Verbose, 0,
                "Setting grouped min max for VTL to {0} and {1} (value: {2}).",
                this.groupedMin,
                this.groupedMax,
                this.CurrentIntValue);
            this.SetGroupedMinMax(groupedMin, groupedMax);
        }

        protected override void UpdateHardware()
        {
            trace.TraceEvent(TraceEventType.Information, 0,
                "Announcing change of configured VTL count on LDE to {0} in/out via UpdateHardware.",
                this.CurrentIntValue);
            this.OnCountChanged();
        }

        ushort IProvidesVirtualTieLineCount.Count
        {
            get
            {
                return (ushort)this.CurrentIntValue;
            }
        }

        public event EventHandler CountChanged;
        private void OnCountChanged()
        {
            var handler = this.CountChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        bool IClampsLiveDanteExpansionVirtualTieLineCount.SetClampToMax(bool clampToMax)
        {
            // Returns false when the requested state is already in place, so repeated calls do
            // nothing; true means the state was switched.
            if (this.clampedToMax == clampToMax)
                return false;

            this.clampedToMax = clampToMax;

            // Turning clamping on pushes the maximum scaled value; turning it off keeps the
            // current value and only restores normal input.
            if (this.clampedToMax)
                this.SetValue(new RealValueEventArgs(this.MaxScaledValue), false);

            this.GenericAssignerFunction.SetInputValidity(this.clampedToMax ?
                InputValidity.ReadOnly : InputValidity.Normal);
            return true;
        }

        private void OnMaximumVtlsChanged(object sender, System.EventArgs e)
        {
            this.UpdateGroupedMinMax(false);
            // While clamped, the maximum is applied again so the pinned value follows a new
            // permitted maximum; the grouped range is updated before this step.
            if (this.clampedToMax)
                this.SetValue(new RealValueEventArgs(this.MaxScaledValue), false);
        }

        private void OnHighestRoutedVtlChanged(object sender, System.EventArgs e)
        {
            this.UpdateGroupedMinMax(false);
        }
    }
}
