/*
 * Publishes the Live Dante Expansion VTL count as an integer generic function that can be assigned
 * to a knob, stored in the showfile as a global value and read through the count interfaces. The
 * allowed range follows two reporters. The lower bound is the highest routed VTL number, or 0 when
 * none is routed, and the upper bound is the maximum permitted VTL count. UpdateHighestValue
 * pushes these bounds through SetGroupedMinMax whenever either reporter fires. A new value reaches
 * consumers only when the base class calls UpdateHardware, which raises CountChanged. Clamp mode
 * pins the value to its maximum and changes the assigner's input validity.
 */
using System;
using System.Diagnostics;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.DanteBulkIO.Reporting;

namespace LiveAudioServer
{
    /// <summary>
    /// Controls the number of Live Dante Expansion VTLs.
    /// </summary>
    [Export(typeof(IProvidesLiveDanteExpansionVirtualTieLineCount))]
    [Export]
    [Export(typeof(IClampsLiveDanteExpansionVirtualTieLineCount))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class AspectConverterMethodTree : IntRealGenericFunction, IProvidesLiveDanteExpansionVirtualTieLineCount,
                                     IClampsLiveDanteExpansionVirtualTieLineCount
    {
        private readonly LdeMaxPermittedVtlsReporter _maxPermittedVtlsReporter;
        private readonly HighestRoutedLdeVtlNumberReporter _highestRoutedVtlReporter;
        /// <summary>
        /// The last grouped bounds pushed to the base, kept so UpdateHighestValue can skip pushing
        /// when neither bound has moved.
        /// </summary>
        private uint _groupedMin;
        private uint _groupedMax;
        /// <summary>
        /// While true, the value is forced to MaxScaledValue on each change of the permitted
        /// maximum.
        /// </summary>
        private bool _clampToMax;
        private EventHandler _countChanged;
        
        /// <summary>
        /// The base receives the range 0 to MaximumVtls as read at construction, and later bound
        /// changes arrive through SetGroupedMinMax.
        /// </summary>
        [ImportingConstructor]
        private AspectConverterMethodTree(LdeMaxPermittedVtlsReporter maxPermittedVtlsReporter,
            HighestRoutedLdeVtlNumberReporter highestRoutedVtlReporter)
            : 
            base(new RealValueEventArgs(), 0, maxPermittedVtlsReporter.MaximumVtls, double.NaN, double.NaN)
        {
            _maxPermittedVtlsReporter = maxPermittedVtlsReporter;
            _highestRoutedVtlReporter = highestRoutedVtlReporter;
            _groupedMin = 0;
            _groupedMax = maxPermittedVtlsReporter.MaximumVtls;

            SetFunctions(
                new KnobGenericAssignerFunction(
                    _functionId, DisplayAs.LineNumber, _names, this, false),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.GlobalValue),
                new NoGenericGrouping(this));

            // A change of the maximum goes through UpdateInputs rather than straight to
            // UpdateHighestValue, so clamp mode can follow the new maximum.
            maxPermittedVtlsReporter.MaximumVtlsChanged += UpdateInputs;
            highestRoutedVtlReporter.NumberOfHighestRoutedLdeVtlChanged += UpdateHighestRoutedLdeVtlNumber;

            // The push is forced because the cached bounds were just seeded from the same values
            // the reporters give, so an unforced call would find no change and push nothing.
            UpdateHighestValue(true);
        }

        private static readonly TraceSource Trace = new SeverityTraceSource(
            "LiveAudioServer.IO.DanteExpansion.DanteExpansionVirtualTieLineCountIntGenericFunction", 
            SourceLevels.Information);

        private static readonly string[] _names = 
            new[] { "LDEC", "LDE VTL count", "Live Dante Expansion Virtual Tie Lines count" };
        private static readonly FunctionId _functionId = 
            new FunctionId("VirtualTieLinesCount", AssignerRegularity.ShowLde, 1);

        private void UpdateHighestValue(bool force = false)
        {
            var highestRouted = _highestRoutedVtlReporter.NumberOfHighestRoutedLdeVtl;
            // With no routed VTL the minimum is 0, and if VTL 12 is the highest routed the grouped
            // minimum becomes 12.
            var minimum = highestRouted.HasValue ? highestRouted.GetValueOrDefault() : (ushort) 0;
            var maximumVtls = _maxPermittedVtlsReporter.MaximumVtls;
            var changed = false;

            if (_groupedMin != minimum)
            {
                _groupedMin = minimum;
                changed = true;
            }

            if (_groupedMax != maximumVtls)
            {
                _groupedMax = maximumVtls;
                changed = true;
            }

            // Without force, an event that leaves both bounds unchanged produces no trace and no
            // push.
            if (!force && !changed) return;

            Trace.TraceEvent(TraceEventType.Verbose, 0,
                    "Setting grouped min max for VTL to {0} and {1} (value: {2}).",
                    _groupedMin, _groupedMax, CurrentIntValue);

            SetGroupedMinMax(_groupedMin, _groupedMax, null, null);
        }

        /// <summary>
        /// Requests the appropriate driver to incorporate the new setting to hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                    "Announcing change of configured VTL count on LDE to {0} in/out via UpdateHardware.",
                    CurrentIntValue);

            // This is the only place that raises CountChanged, so subscribers hear of a new count
            // only after the base class has applied it.
            NotifyValueChanged();
        }

        #region IProvidesLiveDanteExpansionVirtualTieLineCount Members
        ushort IProvidesVirtualTieLineCount.Count
        {
            // The integer value is narrowed to ushort for the interface.
            get { return (ushort) CurrentIntValue; }
        }

        /// <summary>
        /// Fires when the count changes.
        /// </summary>
        public event EventHandler CountChanged
        {
            // Explicit accessors over a private delegate field, which NotifyValueChanged invokes.
            add { _countChanged += value; }
            remove { _countChanged -= value; }
        }

        private void NotifyValueChanged()
        {
            _countChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region IClampsLiveDanteExpansionVirtualTieLineCount Members

        bool IClampsLiveDanteExpansionVirtualTieLineCount.SetClampToMax(bool clampToMax)
        {
            // Returns false when the mode is already as requested, so the caller can tell whether
            // anything changed.
            if (_clampToMax == clampToMax) return false;
            _clampToMax = clampToMax;
            // Turning clamp on moves the value to the maximum at once, and turning it off leaves
            // the value where it is.
            if (_clampToMax) SetValue(new RealValueEventArgs(MaxScaledValue));
            GenericAssignerFunction.SetInputValidity
                (_clampToMax
                     ? InputValidity.MustBeSpecified
                     : InputValidity.MustNotBeSpecified);

            return true;
        }
        #endregion

        private void UpdateInputs(object sender, EventArgs e)
        {
            UpdateHighestValue();
            // After the maximum moves, the clamp is reapplied so the value tracks the new maximum.
            if (_clampToMax) SetValue(new RealValueEventArgs(MaxScaledValue));
        }

        private void UpdateHighestRoutedLdeVtlNumber(object sender, EventArgs e)
        {
            // A change of the highest routed VTL affects only the lower bound, so clamp mode is
            // not reapplied here.
            UpdateHighestValue();
        }
    }
}
