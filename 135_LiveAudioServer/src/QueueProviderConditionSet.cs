/*
 * Exposes the number of virtual tie lines configured on the Live Dante Expansion as a knob-driven
 * integer generic function, shared through MEF under three types. Its range runs from the highest
 * routed VTL number up to the maximum permitted count. Change events from both reporters call
 * UpdateRange, which pushes the bounds through SetGroupedMinMax. The UpdateHardware override
 * raises CountChanged, which readers pair with Count. SetClampToMax can pin the value to the
 * maximum and lock out input, and while clamping is on each change of the maximum re-applies it.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.DanteBulkIO.Reporting;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    #region IntGenericFunction

    /// <summary>
    /// An IntGenericFunction holding a value representing the number of VTL signals that are configured on the LDE.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(IProvidesLiveDanteExpansionVirtualTieLineCount))]
    [Export(typeof(IClampsLiveDanteExpansionVirtualTieLineCount))]
    internal sealed class QueueProviderConditionSet : IntRealGenericFunction, 
        IProvidesLiveDanteExpansionVirtualTieLineCount,
        IProvidesVirtualTieLineCount,
        IClampsLiveDanteExpansionVirtualTieLineCount
    {
        #region CTOR

        private const ushort MinimumCount = 0;
        private readonly LdeMaxPermittedVtlsReporter _maxPermittedVtlsReporter;
        private readonly HighestRoutedLdeVtlNumberReporter _highestRoutedVtlReporter;
        /// <summary>
        /// Cache the last bounds read from the reporters, so UpdateRange can tell whether either
        /// has moved.
        /// </summary>
        private uint _minimum;
        private uint _maximum;

        // If true, the value is held at the maximum whenever the permitted maximum changes.
        private bool _clampToMax;

        /// <summary>
        /// The base starts with a range of 0 to the current maximum. The UpdateRange(true) call at
        /// the end replaces it with the routed-VTL lower bound.
        /// </summary>
        [ImportingConstructor]
        private QueueProviderConditionSet(LdeMaxPermittedVtlsReporter maxPermittedVtlsReporter, HighestRoutedLdeVtlNumberReporter highestRoutedVtlReporter)
            : base(new RealValueEventArgs(), 0, maxPermittedVtlsReporter.MaximumVtls, double.NaN, double.NaN)
        {
            _maxPermittedVtlsReporter = maxPermittedVtlsReporter;
            _highestRoutedVtlReporter = highestRoutedVtlReporter;
            _minimum = 0;
            _maximum = maxPermittedVtlsReporter.MaximumVtls;

            // Attaches the knob function, showfile storage and no grouping before the handlers are
            // hooked up and the range is first pushed.
            SetFunctions(new KnobGenericAssignerFunction(Id,
                DisplayAs.Level_r, Names, this, false, ScaleType.LINEAR, double.NaN,
                double.NaN, 1,
                DisplayUnits.Percent, KnobGenericAssignerFunction.LinkBehaviour.RestoreOrDeleteCentre, false),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.None), new NoGenericGrouping(this));

            // Attach event handlers
            _maxPermittedVtlsReporter.MaximumVtlsChanged += OnMaximumVtlsChanged;
            _highestRoutedVtlReporter.NumberOfHighestRoutedLdeVtlChanged += OnHighestRoutedVtlChanged;

            // Perform the initial initialization of the underlying VTL count.
            UpdateRange(true);
        }

        #endregion

        #region Private Free Functions

        private static readonly TraceSource Tracer = new SeverityTraceSource("LiveAudioServer.IO.DanteExpansion.DanteExpansionVirtualTieLineCountIntGenericFunction",
            SourceLevels.Information);

        private static readonly string[] Names = new[] { "LDEC", "LDE VTL count", "Live Dante Expansion Virtual Tie Lines count" };

        private static readonly FunctionId Id =
            new FunctionId("VirtualTieLinesCount", AssignerRegularity.LiveDanteBulkIOBase, 1, 0);

        /// <summary>
        /// Example: highest routed VTL 12 and maximum 64 give bounds 12 to 64. When force is false
        /// and neither bound changed, nothing is pushed or traced.
        /// </summary>
        private void UpdateRange(bool force)
        {
            ushort highest;
            var maximum = _maxPermittedVtlsReporter.MaximumVtls;
            var isValueChanged = false;

            // Set up the latest value of the lower bound.
            var highestRoutedLdeVtl = _highestRoutedVtlReporter.NumberOfHighestRoutedLdeVtl;
            // No routed VTL reported means a lower bound of 0.
            highest = highestRoutedLdeVtl ?? 0;
            if (_minimum != highest)
            {
                _minimum = highest;
                isValueChanged = true;
            }

            // Set up the latest value of the physical limit.
            if (_maximum != maximum)
            {
                _maximum = maximum;
                isValueChanged = true;
            }

            // Force is needed at construction. There _maximum already equals the reported maximum,
            // and with nothing routed _minimum stays 0, so without force no bounds would ever be
            // pushed.
            if (!force && !isValueChanged)
                return;

            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Setting grouped min max for VTL to {0} and {1} (value: {2}).", _minimum,
                _maximum, CurrentIntValue);
            SetGroupedMinMax(_minimum, _maximum);
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        protected override void UpdateHardware()
        {
            // Each time the override runs it raises CountChanged with the current value, so
            // subscribers re-read Count after every hardware update.
            Tracer.TraceEvent(TraceEventType.Information, 0, "Announcing change of configured VTL count on LDE to {0} in/out via UpdateHardware.", CurrentIntValue);
            OnCountChanged();
        }
        #endregion

        #region IProvidesVirtualTieLineCount Interface

        /// <summary>
        /// The current integer value narrowed to ushort.
        /// </summary>
        ushort IProvidesVirtualTieLineCount.Count { get { return (ushort)CurrentIntValue; } }

        /// <summary>
        /// Explicit accessors over the private delegate field let OnCountChanged invoke it
        /// directly.
        /// </summary>
        public event EventHandler CountChanged
        {
            add { _countChanged += value; }
            remove { _countChanged -= value; }
        }
        #endregion
        
        #region Private Functions

        private EventHandler _countChanged;

        #region Event handlers

        private void OnCountChanged()
        {
            // Copying the delegate guards against the last subscriber leaving between the check
            // and the call.
            var handler = _countChanged;
            if(handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion

        #endregion

        #region IClampsLiveDanteExpansionVirtualTieLineCount Members

        /// <summary>
        /// Returns false when the mode is unchanged. Turning clamping on snaps the value to the
        /// maximum. Input is refused while clamping is on and permitted otherwise.
        /// </summary>
        bool IClampsLiveDanteExpansionVirtualTieLineCount.SetClampToMax(bool clampToMax)
        {
            // An unchanged mode returns false with no side effects, so repeated calls neither
            // re-snap the value nor touch input validity.
            if(_clampToMax == clampToMax)
            {
                return false;
            }

            _clampToMax = clampToMax;

            // If we've been asked to clamp the value to the maximum, then do so now.
            if(_clampToMax)
                SetValue(new RealValueEventArgs(MaxScaledValue));

            // Turning clamping off restores permitted input but leaves the value where clamping
            // put it.
            GenericAssignerFunction.SetInputValidity(_clampToMax ? InputValidity.Permanently_Not_Permitted : InputValidity.Permitted, true);

            return true;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The range is refreshed first, so the clamp below reads MaxScaledValue only after any new
        /// bounds are pushed.
        /// </summary>
        private void OnMaximumVtlsChanged(object sender, EventArgs e)
        {
            UpdateRange(false);

            // Take this opportunity to ensure that the total VTL count is clamped, if that behaviour is desired.
            if(_clampToMax)
                SetValue(new RealValueEventArgs(MaxScaledValue));
        }

        /// <summary>
        /// Moves the lower bound when the highest routed VTL changes; the value itself is not
        /// clamped here.
        /// </summary>
        private void OnHighestRoutedVtlChanged(object sender, EventArgs e) { UpdateRange(false); }

        #endregion
    }

    #endregion
}
