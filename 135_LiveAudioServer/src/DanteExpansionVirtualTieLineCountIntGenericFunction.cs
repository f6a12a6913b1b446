/*
 * Exposes the Live Dante Expansion virtual tie line count as a knob-assignable integer function
 * stored in the showfile. Its range follows two reporters: the lowest allowed value is the highest
 * routed VTL number, and the highest is the reported maximum VTL count. The constructor subscribes
 * to both reporters and forces an initial range. Each later reporter change calls UpdateMinMax,
 * which reapplies the range only when one of the cached values moved. When the base class commits
 * a value, UpdateHardware raises CountChanged for consumers, and SetClampToMax can pin the value
 * to the maximum so that later maximum changes carry it along.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace LiveAudioServer {
    [Export(typeof(IProvidesLiveDanteExpansionVirtualTieLineCount))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IClampsLiveDanteExpansionVirtualTieLineCount))]
    internal sealed class DanteExpansionVirtualTieLineCountIntGenericFunction : IntRealGenericFunction, IProvidesLiveDanteExpansionVirtualTieLineCount, IProvidesVirtualTieLineCount, IClampsLiveDanteExpansionVirtualTieLineCount {
        /// <summary>
        /// Starting value handed to the base class. The base's upper limit starts at the reporter's
        /// current maximum.
        /// </summary>
        private const ushort DefaultVtlCount = 0;
        private static readonly TraceSource Log = new SeverityTraceSource("LiveAudioServer.IO.DanteExpansion.DanteExpansionVirtualTieLineCountIntGenericFunction", SourceLevels.Information);
        private static readonly string[] FriendlyNames = {"LDEC", "LDE VTL count", "Live Dante Expansion Virtual Tie Lines count"};

        private static readonly FunctionId Id = new FunctionId("VirtualTieLinesCount", AssignerRegularity.PermanentAV, 1);

        private readonly LdeMaxPermittedVtlsReporter _ldeMaximumPermittedVtlsReporter;
        private uint _maximumPermittedValue;
        private bool _clampToMaximumPermittedValue;
        private EventHandler _countChanged;

        private readonly HighestRoutedLdeVtlNumberReporter _highestRoutedLdeVtlNumberReporter = new HighestRoutedLdeVtlNumberReporter();
        /// <summary>
        /// Last highest-routed number pushed as the minimum. It is compared against the reporter to
        /// detect a change.
        /// </summary>
        private uint _highestRoutedLdeVtl;

        [ImportingConstructor]
        private DanteExpansionVirtualTieLineCountIntGenericFunction(LdeMaxPermittedVtlsReporter ldeMaximumPermittedVtlsReporter)
            : base(new RealValueEventArgs(), DefaultVtlCount, ldeMaximumPermittedVtlsReporter.MaximumVtls) {
            _ldeMaximumPermittedVtlsReporter = ldeMaximumPermittedVtlsReporter;
            _highestRoutedLdeVtl = 0;
            _maximumPermittedValue = _ldeMaximumPermittedVtlsReporter.MaximumVtls;
            SetFunctions(new KnobGenericAssignerFunction(Id, DisplayAs.Percentage, FriendlyNames, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.MixProperty), new NoGenericGrouping(this));
            _ldeMaximumPermittedVtlsReporter.MaximumVtlsChanged += _ldeMaxPermittedNumberVtlsOptionsAvailabilityReporter_VtlsAvailableChanged;
            _highestRoutedLdeVtlNumberReporter.NumberOfHighestRoutedLdeVtlChanged += HighestRoutedLdeVtlNumber_NumberOfHighestRoutedLdeVtlChanged;
            // Forced so the grouped range is applied even when the cached values already match the
            // reporters, as the maximum does after the copy above.
            UpdateMinMax(true);
        }

        private void UpdateMinMax(bool forceGroupMinMax) {
            // A null highest routed number counts as 0, so with nothing routed the count may go
            // down to 0.
            var highestRoutedVtl = _highestRoutedLdeVtlNumberReporter.NumberOfHighestRoutedLdeVtl.GetValueOrDefault();
            var comparableMaxValue = _ldeMaximumPermittedVtlsReporter.MaximumVtls;
            bool minMaxPairChanged = false;
            if (_highestRoutedLdeVtl != highestRoutedVtl) {
                _highestRoutedLdeVtl = highestRoutedVtl;
                minMaxPairChanged = true;
            }
            if (_maximumPermittedValue != comparableMaxValue) {
                _maximumPermittedValue = comparableMaxValue;
                minMaxPairChanged = true;
            }
            // Example: with highest routed 5 and maximum 64 both unchanged since the last call,
            // this returns unless forced. If either moved, SetGroupedMinMax(5, 64) runs.
            if (forceGroupMinMax == false && minMaxPairChanged == false) { return; }
            
            Log.TraceEvent(TraceEventType.Verbose, 0, "Setting grouped min max for VTL to {0} and {1} (value: {2}).", _highestRoutedLdeVtl, _maximumPermittedValue, CurrentIntValue);
            SetGroupedMinMax(_highestRoutedLdeVtl, _maximumPermittedValue);
        }

        protected override void UpdateHardware() {
            Log.TraceEvent(TraceEventType.Information, 0, "Announcing change of configured VTL count on LDE to {0} in/out via UpdateHardware.", CurrentIntValue);
            OnCountChanged();
        }

        ushort IProvidesVirtualTieLineCount.Count { get { return (ushort) CurrentIntValue; } }

        /// <summary>
        /// Lock-free add and remove. Each accessor retries until CompareExchange installs the
        /// combined delegate over exactly the delegate it read, so concurrent subscriptions are not
        /// lost.
        /// </summary>
        public event EventHandler CountChanged {
            add {
                EventHandler handler;
                EventHandler assumed;
                do {
                    assumed = _countChanged;
                    handler = assumed + value;
                }
                while (assumed != System.Threading.Interlocked.CompareExchange(ref _countChanged, handler, assumed));
            }
            remove {
                EventHandler handler;
                EventHandler assumed;
                do {
                    assumed = _countChanged;
                    handler = assumed - value;
                }
                while (assumed != System.Threading.Interlocked.CompareExchange(ref _countChanged, handler, assumed));
            }
        }

        private void OnCountChanged() {
            var handler = _countChanged;
            if (handler != null) { handler(this, EventArgs.Empty); };
        }

        bool IClampsLiveDanteExpansionVirtualTieLineCount.SetClampToMax(bool clamp) {
            // Returns false when the requested clamp state is already in effect, so callers can
            // tell whether anything changed.
            if (_clampToMaximumPermittedValue == clamp) { return false; }
            _clampToMaximumPermittedValue = clamp;

            // Turning clamping on moves the value straight to the current maximum as an internal
            // change. Turning it off leaves the value where it is.
            if (_clampToMaximumPermittedValue == true) { SetValue(new RealValueEventArgs(MaxScaledValue), false, FunctionNewValueOrigin.Internal); }

            // Can't be "Ignored" but rather needs to be "FittedToValue" to indicate this is a transient fit (vs Ignored, which means no change to the value at added time, even if we force grouping)
            GenericAssignerFunction.SetInputValidity(_clampToMaximumPermittedValue ? InputValidity.FittedToValue : InputValidity.Ignored, true);
            return true;
        }

        private void _ldeMaxPermittedNumberVtlsOptionsAvailabilityReporter_VtlsAvailableChanged(object sender, EventArgs e) {
            UpdateMinMax(false);
            // The range is updated first, so MaxScaledValue already reflects the new maximum when
            // the clamped value follows it.
            if (_clampToMaximumPermittedValue) { SetValue(new RealValueEventArgs(MaxScaledValue), false, FunctionNewValueOrigin.Internal); }
        }

        private void HighestRoutedLdeVtlNumber_NumberOfHighestRoutedLdeVtlChanged(object sender, EventArgs e) {
            UpdateMinMax(false);
        }
    }
}
