/*
 * Holds the configured Live Dante Expansion virtual tie line count as an integer knob stored in
 * the showfile, exported under several interfaces as one shared part. Its grouped range follows
 * two reporters. The lower bound is the highest routed VTL number, or 0 when none is routed. The
 * upper bound is the maximum permitted VTL count. A change event from either reporter recomputes
 * the range. A base-class hardware update raises CountChanged, and consumers then read Count. A
 * clamp flag pins the value to the maximum and switches input validity between Ok and Forbidden.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.DanteBulkIO.Reporting;

namespace LiveAudioServer {
    /// <summary>
    ///     Provides functions for clamping and providing the memory value
    ///     of Dante Expansion Virtual Tie Lines as a number.
    /// </summary>
    [Export(typeof(IClampsLiveDanteExpansionVirtualTieLineCount))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(IProvidesLiveDanteExpansionVirtualTieLineCount))]
    internal sealed class DanteExpansionVirtualTieLineCountIntGenericFunction : IntRealGenericFunction,
                                                 IProvidesLiveDanteExpansionVirtualTieLineCount,
                                                 IProvidesVirtualTieLineCount,
                                                 IClampsLiveDanteExpansionVirtualTieLineCount {
        /// <summary>
        /// Serves as the base range's lower end and as the grouped minimum whenever no VTL is
        /// routed.
        /// </summary>
        private const ushort MinimumCount = 0;

        private static readonly TraceSource Tracer =
            new SeverityTraceSource
                ("LiveAudioServer.IO.DanteExpansion" +
                 ".DanteExpansionVirtualTieLineCountIntGenericFunction",
                 SourceLevels.Information);

        private static readonly string[] FunctionNames =
        {
            "LDEC",
            "LDE VTL count",
            "Live Dante Expansion Virtual Tie Lines count"
        };

        private static readonly FunctionId FunctionIdentifier =
            new FunctionId
                ("VirtualTieLinesCount",
                 AssignerRegularity.DanteSystemSettings, 1, 0);

        private readonly LdeMaxPermittedVtlsReporter
            _maxPermittedVtlsReporter;

        private readonly HighestRoutedLdeVtlNumberReporter
            _highestRoutedVtlReporter;

        /// <summary>
        /// Cached grouped bounds. UpdateGroupedMinMax compares against them so that
        /// SetGroupedMinMax runs only on a real change unless forced.
        /// </summary>
        private uint _groupedMinimum;
        private uint _groupedMaximum;
        /// <summary>
        /// False until SetClampToMax(true) is called.
        /// </summary>
        private bool _clampToMax;
        private EventHandler _countChanged;

        /// <summary>
        /// The base range is fixed at 0..MaximumVtls as read at construction, and later changes
        /// move only the grouped range. The cache already holds 0 and that maximum, so with nothing
        /// routed no difference would be found. Forcing the first update therefore guarantees that
        /// SetGroupedMinMax runs once.
        /// </summary>
        [ImportingConstructor]
        private DanteExpansionVirtualTieLineCountIntGenericFunction(
            LdeMaxPermittedVtlsReporter vtlsReporter,
            HighestRoutedLdeVtlNumberReporter highestRoutedLdeVtlNumber)
            : base
                (new RealValueEventArgs(), MinimumCount,
                 vtlsReporter.MaximumVtls) {
            _maxPermittedVtlsReporter = vtlsReporter;
            _highestRoutedVtlReporter = highestRoutedLdeVtlNumber;
            _groupedMinimum = MinimumCount;
            _groupedMaximum =
                vtlsReporter.MaximumVtls;

            this.SetFunctions
                (
                 new KnobGenericAssignerFunction
                     (FunctionIdentifier,
                      DisplayAs.Number, FunctionNames, this,
                      false),
                 new ShowfileStorageGenericStorage(this),
                 new NoGenericGrouping(this)
                );

            _maxPermittedVtlsReporter.MaximumVtlsChanged
                                           +=
                                               OnMaximumVtlsChanged;


            _highestRoutedVtlReporter.
                NumberOfHighestRoutedLdeVtlChanged +=
                OnHighestRoutedVtlChanged;

            UpdateGroupedMinMax(true);
        }

        private void UpdateGroupedMinMax(
            bool force) {
            // Example: highest routed VTL 12 and maximum 64 give a range of 12..64. When routing
            // drops to none, the null result falls back to 0 and the range becomes 0..64.
            var minimum =
                _highestRoutedVtlReporter.NumberOfHighestRoutedLdeVtl
                   ??
                   MinimumCount;

            var maximum =
                _maxPermittedVtlsReporter.MaximumVtls;

            var changed = false;
            if (_groupedMinimum != minimum)
            {
                _groupedMinimum = minimum;
                changed = true;
            }
            if (_groupedMaximum !=
                maximum)
            {
                _groupedMaximum =
                    maximum;
                changed = true;
            }

            // Unforced calls with unchanged bounds stop here, which avoids redundant trace output
            // and SetGroupedMinMax calls.
            if (!force && !changed)
                return;

            Tracer.TraceEvent(
                TraceEventType.Verbose,
                0,
                "Setting grouped min max for VTL to {0} and {1} (value: {2}).",
                _groupedMinimum,
                _groupedMaximum,
                CurrentIntValue);

            SetGroupedMinMax
                (_groupedMinimum,
                 _groupedMaximum);
        }

        /// <summary>
        /// No device is written here. The change is only announced, and listeners read the new
        /// count through Count.
        /// </summary>
        protected override void UpdateHardware() {
            Tracer.TraceEvent(
                TraceEventType.Information,
                0,
                "Announcing change of configured VTL count on LDE to {0} " +
                "in/out via UpdateHardware.",
                CurrentIntValue);

            OnCountChanged();
        }

        ushort IProvidesVirtualTieLineCount.Count {
            // The current knob value, narrowed to ushort.
            get { return (ushort)CurrentIntValue; }
        }

        public event EventHandler CountChanged {
            add { _countChanged += value; }
            remove { _countChanged -= value; }
        }

        private void OnCountChanged() {
            var handler = _countChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns false and does nothing when the flag already has the requested value; otherwise
        /// returns true. Turning clamping on moves the value to MaxScaledValue and marks input Ok.
        /// Turning it off keeps the current value but marks input Forbidden.
        /// </summary>
        bool IClampsLiveDanteExpansionVirtualTieLineCount.SetClampToMax(
            bool clampFlag) {
            if (_clampToMax == clampFlag)
                return false;

            _clampToMax = clampFlag;

            if(_clampToMax)
                SetValue(new RealValueEventArgs(MaxScaledValue));

            GenericAssignerFunction.SetInputValidity((_clampToMax ?
                                                          InputValidity.Ok :
                                                              InputValidity.Forbidden),
                                                     true);
            return true;
        }

        /// <summary>
        /// The grouped bounds are refreshed first. If clamping is on, the value is then pinned
        /// again to the maximum, so it follows a new permitted VTL count.
        /// </summary>
        private void OnMaximumVtlsChanged(
            object sender,
            EventArgs e) {
            UpdateGroupedMinMax(false);
            if (_clampToMax)
                SetValue(new RealValueEventArgs(MaxScaledValue));
        }
        /// <summary>
        /// Only the lower bound depends on routing, so the value is not pinned again here.
        /// </summary>
        private void OnHighestRoutedVtlChanged(
            object sender,
            EventArgs e) {
            UpdateGroupedMinMax(false);
        }
    }
}
