/*
 * Holds the virtual tie line count for one Blacklight port and direction as an integer assignable
 * function. Its allowed range runs from the highest routed VTL number up to the maximum permitted
 * VTLs. The range is checked again whenever either reporter raises its change event. The
 * constructor builds the base with the range 0 to MaximumVtls, then attaches the knob assigner,
 * showfile storage and no-grouping parts. It then subscribes to both reporters and forces one
 * range push. When the framework calls UpdateHardware, the class raises CountChanged, and
 * listeners read the value back through Count.
 */
using System;
using PRIRORA.Blacklight.Bridge;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace LiveAudioServer
{
    /// <summary>
    /// Blacklight II Bridge Virtual Tie Lines Count
    /// </summary>
    public class BlacklightBridgeVtlCountFunction : IntRealGenericFunction,
                                                 IProvidesBlacklightBridgeVirtualTieLineCount,
                                                 IProvidesVirtualTieLineCount
    {
        /// <summary>
        /// The base range of 0 to MaximumVtls is only a starting point; UpdateMinMax at the end of
        /// the constructor replaces it with the real floor.
        /// </summary>
        public BlacklightBridgeVtlCountFunction(int portNumber, SignalFlows signalFlows,
                                                BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter,
                                                HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlNumberReporter)
            : base(new RealValueEventArgs(), 0, maxPermittedVtlsReporter.MaximumVtls)
        {
            Log.TraceEvent(TraceEventType.Verbose, 0,
                string.Format("Creating function for blacklight port {0} with VTL count min {1} and max {2}",
                              portNumber, MinimumVtlCount, maxPermittedVtlsReporter.MaximumVtls));

            this.maxPermittedVtlsReporter = maxPermittedVtlsReporter;
            this.highestRoutedVtlNumberReporter = highestRoutedVtlNumberReporter;
            // These fields hold the last range sent by SetGroupedMinMax, so they start equal to
            // the base range and later change tests compare against it.
            this.minimumVtls = 0;
            this.maximumVtls = maxPermittedVtlsReporter.MaximumVtls;
            var identifier = CreateFunctionId(portNumber, signalFlows);

            // The identifier carries the direction and the port number; BlacklightPortNumber later
            // reads the port back from the assigner built here.
            SetFunctions(
                new KnobGenericAssignerFunction(identifier, DisplayAs.Integer, FunctionNames, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.LocalFunctionStorage),
                new NoGenericGrouping(this));

            this.maxPermittedVtlsReporter.MaximumVtlsChanged += OnMaximumVtlsChanged;
            this.highestRoutedVtlNumberReporter.NumberOfHighestRoutedVtlChanged += OnHighestRoutedVtlChanged;

            // Forcing the call means SetGroupedMinMax runs even when nothing differs from the
            // starting fields, for example when no VTL is routed and the maximum is unchanged.
            UpdateMinMax(true);
        }
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("LiveAudioServer.IconSerializerGroupAttribute", SourceLevels.Information);

        private static readonly string[] FunctionNames = { "BVC", "BLIIB VTL count", "Blacklight II Bridge Virtual Tie Lines Count" };

        /// <summary>
        /// The blacklight port that this Blacklight II Bridge Virtual Tie Lines Count AssignableFunction is for
        /// </summary>
        public int BlacklightPortNumber
        {
            get { return GenericAssignerFunction.Regular; }
        }

        /// <summary>
        /// The explicit cast narrows the current value to ushort with no clamping done here.
        /// </summary>
        ushort IProvidesVirtualTieLineCount.Count { get { return (ushort)CurrentIntValue; } }

        public event EventHandler CountChanged;

        protected void OnCountChanged()
        {
            // Copying the handler to a local first means an unsubscribe between the null check and
            // the call cannot cause a null dereference.
            var handler = CountChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// No device is written here; raising CountChanged is how the new count reaches whoever
        /// consumes Count.
        /// </summary>
        protected override void UpdateHardware()
        {
            Log.TraceEvent(TraceEventType.Verbose, 0, string.Format("UpdateHardware received for port {0}", BlacklightPortNumber));
            OnCountChanged();
        }

        private void UpdateMinMax(bool force)
        {
            // When nothing is routed, the reporter gives null and the floor falls back to 0. For
            // example, a highest routed VTL of 5 with a maximum of 32 gives the range 5 to 32.
            var numberOfHighestRoutedVtl = highestRoutedVtlNumberReporter.NumberOfHighestRoutedVtl ?? MinimumVtlCount;
            var maximumemVtls = maxPermittedVtlsReporter.MaximumVtls;
            var changed = false;

            if (minimumVtls != numberOfHighestRoutedVtl)
            {
                minimumVtls = numberOfHighestRoutedVtl;
                changed = true;
            }

            if (maximumVtls != maximumemVtls)
            {
                maximumVtls = maximumemVtls;
                changed = true;
            }
            
            // Calls from the event handlers pass force as false, so the range is pushed only when
            // the floor or ceiling actually changed.
            if (!force && !changed) return;

            Log.TraceEvent(TraceEventType.Verbose, 0, string.Format("Setting grouped min max for VTL to {0} and {1} (value: {2}).",
                minimumVtls, maximumVtls, CurrentIntValue));
            SetGroupedMinMax(minimumVtls, maximumVtls);
        }

        private static FunctionId CreateFunctionId(int portNumber, SignalFlows signalFlows)
        {
            // The mask test picks "Output" for any flags value that includes Output and "Input"
            // for every other value.
            return new FunctionId(((signalFlows & SignalFlows.Output) == SignalFlows.Output ? "Output" : "Input") + "BlacklightBridgeVirtualTieLineCount",
                                       AssignerRegularity.Blacklight, portNumber);
        }

        /// <summary>
        /// Both reporter events recompute the whole range, because the floor and ceiling are always
        /// sent together.
        /// </summary>
        private void OnMaximumVtlsChanged(object sender, EventArgs e)
        {
            UpdateMinMax(false);
        }

        private void OnHighestRoutedVtlChanged(object sender, EventArgs e)
        {
            UpdateMinMax(false);
        }

        private readonly BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter;
        private readonly HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlNumberReporter;
        private UInt32 minimumVtls;
        private UInt32 maximumVtls;

        private const ushort MinimumVtlCount = 0;
    }
}
