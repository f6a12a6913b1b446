/*
 * Holds the configured number of Live Dante Expansion virtual tie lines as an integer generic
 * function, exported under three contracts. The absolute range runs from 0 to the reported
 * maximum. The grouped range runs from the highest routed VTL number up to that maximum, and both
 * reporter events refresh it. When the value reaches hardware, CountChanged is raised for
 * IProvidesVirtualTieLineCount consumers. Clamp mode pins the value at the maximum and makes input
 * read-only until clamping is turned off.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.DualDomainRouting;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesLiveDanteExpansionVirtualTieLineCount))]
    [Export(typeof(IClampsLiveDanteExpansionVirtualTieLineCount))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteExpansionVirtualTieLineCountIntGenericFunction : IntRealGenericFunction, IProvidesLiveDanteExpansionVirtualTieLineCount, IProvidesVirtualTieLineCount, IClampsLiveDanteExpansionVirtualTieLineCount
    {
        /// <summary>
        /// At Information level, the Verbose grouped min/max messages are filtered out and only the
        /// UpdateHardware announcement is written.
        /// </summary>
        private static readonly TraceSource TRACE_SOURCE_FOR_CLASS = new SeverityTraceSource("LiveAudioServer.IO.DanteExpansion.DanteExpansionVirtualTieLineCountIntGenericFunction", SourceLevels.Information);

        private static readonly FunctionId _functionId
            = new FunctionId("VirtualTieLinesCount", AssignerRegularity.StandardAndStrictlyAdvisory, 1, 0);

        /// <summary>
        /// The grouped fields are seeded with the base range. UpdateGroupedMinMax(true) then pushes
        /// the grouped range even if nothing differs.
        /// </summary>
        [ImportingConstructor]
        private DanteExpansionVirtualTieLineCountIntGenericFunction(LdeMaxPermittedVtlsReporter maxPermittedVtlsReporter)
            : base(new RealValueEventArgs(), 0, maxPermittedVtlsReporter.MaximumVtls, double.NaN, double.NaN)
        {
            _maxPermittedVtlsReporter = maxPermittedVtlsReporter;
            _groupedMin = 0;
            _groupedMax = maxPermittedVtlsReporter.MaximumVtls;

            SetFunctions(
                new KnobGenericAssignerFunction(_functionId, DisplayAs.Integer, _functionNames, this),
                new ShowfileStorageGenericStorage(this),
                new NoGenericGrouping(this));

            _maxPermittedVtlsReporter.MaximumVtlsChanged += OnMaximumVtlsChanged;
            // The highest-routed reporter comes from a field initializer, which runs before the
            // constructor body, so it can be subscribed here.
            _highestRoutedVtlNumberReporter.NumberOfHighestRoutedLdeVtlChanged += OnHighestRoutedVtlChanged;
            UpdateGroupedMinMax(true);
        }


        private static readonly string[] _functionNames = { "LDEC", "LDE VTL count", "Live Dante Expansion Virtual Tie Lines count" };

        /// <summary>
        /// The lower bound follows the highest routed VTL, with null treated as 0. For example, if
        /// VTL 5 is routed and 32 are permitted, the grouped range is 5 to 32, so the count cannot
        /// drop below a VTL in use. With force false, an unchanged pair is not pushed again.
        /// </summary>
        private void UpdateGroupedMinMax(bool force)
        {
            var highestRouted = _highestRoutedVtlNumberReporter.NumberOfHighestRoutedLdeVtl ?? 0;
            var maximum = _maxPermittedVtlsReporter.MaximumVtls;

            var changed = false;
            if (_groupedMin != highestRouted)
            {
                _groupedMin = highestRouted;
                changed = true;
            }
            if (_groupedMax != maximum)
            {
                _groupedMax = maximum;
                changed = true;
            }

            if (!force && !changed)
            {
                return;
            }

            TRACE_SOURCE_FOR_CLASS.TraceEvent(
                TraceEventType.Verbose,
                0,
                "Setting grouped min max for VTL to {0} and {1} (value: {2}).",
                _groupedMin, _groupedMax, CurrentIntValue);
            SetGroupedMinMax(_groupedMin, _groupedMax);
        }

        /// <summary>
        /// Nothing is written to hardware here. Consumers of CountChanged react to the new count
        /// instead.
        /// </summary>
        protected override void UpdateHardware()
        {
            TRACE_SOURCE_FOR_CLASS.TraceEvent(
                TraceEventType.Information,
                0,
                "Announcing change of configured VTL count on LDE to {0} in/out via UpdateHardware.",
                CurrentIntValue);
            OnCountChanged();
        }

        #region IProvidesVirtualTieLineCount

        ushort IProvidesVirtualTieLineCount.Count
        {
            get
            {
                // CurrentIntValue is narrowed to ushort for this interface.
                return (ushort)CurrentIntValue;
            }
        }

        public event EventHandler CountChanged;

        private void OnCountChanged()
        {
            // Copying the delegate to a local keeps a handler removed between the null check and
            // the call from causing a NullReferenceException.
            var countChanged = CountChanged;
            if (countChanged != null)
            {
                countChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region IClampsLiveDanteExpansionVirtualTieLineCount

        /// <summary>
        /// Returns false and does nothing when the mode is unchanged. Enabling clamping moves the
        /// value to the maximum and makes it read-only. Disabling it keeps the current value and
        /// restores read-write.
        /// </summary>
        bool IClampsLiveDanteExpansionVirtualTieLineCount.SetClampToMax(bool clampToMax)
        {
            if (_clampToMax == clampToMax)
            {
                return false;
            }

            _clampToMax = clampToMax;

            if (_clampToMax)
            {
                SetValue(new RealValueEventArgs(MaxScaledValue));
            }

            GenericAssignerFunction.SetInputValidity(
                _clampToMax ? InputValidity.ReadOnly : InputValidity.ReadWrite);

            return true;
        }

        #endregion

        private bool _clampToMax;

        /// <summary>
        /// While clamped, the value follows a new maximum. For example, if the maximum goes from 32
        /// to 16, the value becomes 16.
        /// </summary>
        private void OnMaximumVtlsChanged(object sender, EventArgs e)
        {
            UpdateGroupedMinMax(false);

            if (_clampToMax)
            {
                SetValue(new RealValueEventArgs(MaxScaledValue));
            }
        }

        private void OnHighestRoutedVtlChanged(object sender, EventArgs e)
              => UpdateGroupedMinMax(false);

        #region Fields

        private readonly LdeMaxPermittedVtlsReporter _maxPermittedVtlsReporter;

        private readonly HighestRoutedLdeVtlNumberReporter _highestRoutedVtlNumberReporter = new HighestRoutedLdeVtlNumberReporter();

        /// <summary>
        /// The last grouped bounds pushed are kept so that UpdateGroupedMinMax can skip pushes that
        /// repeat them.
        /// </summary>
        private uint _groupedMin;

        private uint _groupedMax;

        #endregion
    }
}
