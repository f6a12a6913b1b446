/*
 * Exposes the number of Live Dante Expansion virtual tie lines as an integer assignable function
 * that is stored in the showfile, and announces committed changes through CountChanged. Its usable
 * range runs from the highest currently routed tie line number to the maximum permitted count.
 * Both bounds come from reporters whose change events rebuild the range. When clamping is switched
 * on, the value is pinned to the top of the range and follows the maximum as it changes.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.NetworkTypes;

namespace LiveAudioServer
    {
    [PartCreationPolicy (CreationPolicy.Shared)]
    [Export]
    [Export (typeof (IProvidesLiveDanteExpansionVirtualTieLineCount))]
    [Export (typeof (IClampsLiveDanteExpansionVirtualTieLineCount))]
    internal sealed class ClientSetDirectoryManager : IntRealGenericFunction, IProvidesLiveDanteExpansionVirtualTieLineCount, IClampsLiveDanteExpansionVirtualTieLineCount
        {
        /// <summary>
        /// Serves as the absolute minimum passed to the base and as the grouped minimum when no tie
        /// line is routed.
        /// </summary>
        private const ushort NumberOfLdeVirtualTieLinesProvidedWithoutExpansion = 0;

        private static readonly string[] Aliases = new[] { "LDEC", "LDE VTL count", "Live Dante Expansion Virtual Tie Lines count" };
        private readonly LdeMaxPermittedVtlsReporter numberOfMaxPermittedVtlsReporter;
        private readonly PRIRORA.DanteBulkIO.Reporting.HighestRoutedLdeVtlNumberReporter highestRoutedLdeVtlNumberReporter;
        /// <summary>
        /// Holds the last grouped bounds. These are compared against fresh reporter values to
        /// decide whether the range must be reapplied.
        /// </summary>
        private uint minimumIndex;
        private uint maximumIndex;
        private bool isAutomaticallyClamped;
        private EventHandler countChanged;

        [ImportingConstructor]
        private ClientSetDirectoryManager (LdeMaxPermittedVtlsReporter maxPermittedVtlsReporter, PRIRORA.DanteBulkIO.Reporting.HighestRoutedLdeVtlNumberReporter highestRoutedLdeVtlNumberReporter)
            : base (new RealValueEventArgs(), NumberOfLdeVirtualTieLinesProvidedWithoutExpansion, maxPermittedVtlsReporter.MaximumVtls, Double.NaN, Double.NaN)
            {
            this.numberOfMaxPermittedVtlsReporter = maxPermittedVtlsReporter;
            this.highestRoutedLdeVtlNumberReporter = highestRoutedLdeVtlNumberReporter;
            this.minimumIndex = NumberOfLdeVirtualTieLinesProvidedWithoutExpansion;
            this.maximumIndex = maxPermittedVtlsReporter.MaximumVtls;
            this.SetFunctions (new KnobGenericAssignerFunction (FunctionAlias, DisplayAs.Integer, Aliases, this), new ShowfileStorageGenericStorage (this), new NoGenericGrouping (this));
            this.numberOfMaxPermittedVtlsReporter.MaximumVtlsChanged += this.HandleMaxPermittedVtlsMaximumVtlsChanged;
            this.highestRoutedLdeVtlNumberReporter.NumberOfHighestRoutedLdeVtlChanged += this.HandleHighestRoutedLdeVtlNumberNumberOfHighestRoutedLdeVtlChanged;
            // The fields were just set to zero and the current maximum, so without forceReset the
            // range would be applied only if a tie line were already routed. Forcing makes sure
            // the initial grouped range is always set.
            this.BuildGrouping (forceReset: true);
            }

        private void BuildGrouping (bool forceReset)
            {
            var newMinimumIndex = this.highestRoutedLdeVtlNumberReporter.NumberOfHighestRoutedLdeVtl ?? NumberOfLdeVirtualTieLinesProvidedWithoutExpansion;

            var newMaximumIndex = this.numberOfMaxPermittedVtlsReporter.MaximumVtls;

            var changed = false;

            if (this.minimumIndex != newMinimumIndex)
                {
                this.minimumIndex = newMinimumIndex;
                changed = true;
                }

            if (this.maximumIndex != newMaximumIndex)
                {
                this.maximumIndex = newMaximumIndex;
                changed = true;
                }

            // When neither bound has changed, the trace and the SetGroupedMinMax call are skipped
            // unless the caller forces a reset.
            if (!forceReset && !changed)
                {
                return;
                }

            TheTrace.TraceEvent (System.Diagnostics.TraceEventType.Verbose, 0, "Setting grouped min max for VTL to {0} and {1} (value: {2}).", this.minimumIndex, this.maximumIndex, this.CurrentIntValue);
            this.SetGroupedMinMax (this.minimumIndex, this.maximumIndex);
            }

        protected override void UpdateHardware()
            {
            // Rather than writing to a device, a committed value change is turned into a
            // CountChanged notification for consumers of the count.
            TheTrace.TraceEvent (System.Diagnostics.TraceEventType.Information, 0, "Announcing change of configured VTL count on LDE to {0} in/out via UpdateHardware.", this.CurrentIntValue);
            this.OnCountChanged();
            }

        ushort IProvidesVirtualTieLineCount.Count => (ushort)this.CurrentIntValue;

        public event EventHandler CountChanged
            {
            add => this.countChanged += value;
            remove => this.countChanged -= value;
            }

        private void OnCountChanged()
            {
            this.countChanged?.Invoke (this, EventArgs.Empty);
            }

        bool IClampsLiveDanteExpansionVirtualTieLineCount.SetClampToMax (bool setClampToMax)
            {
            // Returns false when the requested state already holds, so callers can tell whether
            // anything changed.
            if (this.isAutomaticallyClamped == setClampToMax)
                {
                return false;
                }

            this.isAutomaticallyClamped = setClampToMax;

            // Enabling the clamp moves the value to the top of the range at once; disabling it
            // leaves the current value where it is.
            if (this.isAutomaticallyClamped)
                {
                this.SetValue (new RealValueEventArgs (MaxScaledValue));
                }

            this.GenericAssignerFunction.SetInputValidity (this.isAutomaticallyClamped
                                                               ? InputValidity.Neutral
                                                               : InputValidity.Normal, true);

            return true;
            }

        private static readonly System.Diagnostics.TraceSource TheTrace = new PRIRORA.Severity.SeverityTraceSource ("LiveAudioServer.IO.DanteExpansion.DanteExpansionVirtualTieLineCountIntGenericFunction", System.Diagnostics.SourceLevels.Information);
        private static readonly FunctionId FunctionAlias = new FunctionId ("VirtualTieLinesCount", AssignerRegularity.LiveDanteExpansionStreamingCount, 1, 0);

        private void HandleMaxPermittedVtlsMaximumVtlsChanged (object sender, EventArgs e)
            {
            this.BuildGrouping (forceReset: false);
            // While clamped, the value is set again after the range is rebuilt, so it tracks the
            // new maximum.
            if (this.isAutomaticallyClamped)
                {
                this.SetValue (new RealValueEventArgs(this.MaxScaledValue));
                }
            }

        private void HandleHighestRoutedLdeVtlNumberNumberOfHighestRoutedLdeVtlChanged (object sender, EventArgs e)
            {
            this.BuildGrouping (forceReset: false);
            }
        }
    }
