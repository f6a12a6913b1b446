/*
 * Exposes a per-port virtual tie line count as a numeric generic function whose allowed range
 * follows two reporters: the lower bound tracks the highest routed VTL number and the upper bound
 * tracks the maximum permitted VTLs. The constructor wires up an assigner knob, showfile storage
 * and no grouping, subscribes to both reporters, forces one range update, and then attaches a port
 * mode control whose changes reset the count to zero. Hardware updates only log and raise
 * CountChanged.
 */
namespace LiveAudioServer
{
    using System;
    using System.Diagnostics;
    using PRIRORA.AssignerLib;
    using PRIRORA.Blacklight.Bridge;
    using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
    using PRIRORA.DanteBulkIO.Reporting;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.Severity;

    public class DomainListOutlineAttribute : IntRealGenericFunction, IProvidesBlacklightBridgeVirtualTieLineCount, IProvidesVirtualTieLineCount
    {
        private static readonly SeverityTraceSource Trace = new("LiveAudioServer.DomainListOutlineAttribute", SourceLevels.Information);

        private static readonly string[] Labels = { "BVC", "BLIIB VTL count", "Blacklight II Bridge Virtual Tie Lines Count" };

        private const ushort MinVtlCount = 0;
        private readonly BlacklightBridgeMaxPermittedVtlsReporter maxVtlsReporter;
        private readonly HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedReporter;

        /// <summary>
        /// The cached bounds are the range last applied, so reporter events call SetGroupedMinMax
        /// only when a bound actually moves.
        /// </summary>
        private uint currentMin;
        private uint currentMax;

        public DomainListOutlineAttribute(int portNumber, SignalFlows signalFlow, BlacklightBridgeMaxPermittedVtlsReporter maxReporter,
            HighestRoutedBlacklightBridgeVtlNumberReporter highestReporter)
            : base(new RealValueEventArgs(), MinVtlCount, maxReporter.MaximumVtls)
        {
            Trace.TraceEvent(TraceEventType.Verbose, MinVtlCount, $"Creating function for blacklight port {portNumber} with VTL count min {MinVtlCount} and max {maxReporter.MaximumVtls}");
            maxVtlsReporter = maxReporter;
            highestRoutedReporter = highestReporter;
            // Seeded with the same bounds given to the base constructor, so the cache starts in
            // step with the function's range.
            currentMin = MinVtlCount;
            currentMax = maxReporter.MaximumVtls;
            var functionId = CreateFunctionId(portNumber, signalFlow);
            SetFunctions(new KnobGenericAssignerFunction(functionId, DisplayAs.KnobEditBox, Labels, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Connection), new NoGenericGrouping(this));
            maxVtlsReporter.MaximumVtlsChanged += OnMaximumVtlsChanged;
            highestRoutedReporter.NumberOfHighestRoutedVtlChanged += OnHighestRoutedVtlChanged;
            // Forcing applies the range once even when neither bound differs from the seeded
            // values, for example when nothing is routed and the maximum is unchanged.
            UpdateMinMax(true);
            AssignPortModeControl(portNumber, signalFlow);
        }

        public int BlacklightPortNumber => GenericAssignerFunction.Regular;

        /// <summary>
        /// Exposes the current integer value narrowed to ushort.
        /// </summary>
        ushort IProvidesVirtualTieLineCount.Count => (ushort)CurrentIntValue;

        public event EventHandler CountChanged;

        protected void UpdateForm() => CountChanged?.Invoke(this, EventArgs.Empty);
        protected override void UpdateHardware() {
            Trace.TraceEvent(TraceEventType.Verbose, MinVtlCount, $"UpdateHardware received for port {BlacklightPortNumber}");
            UpdateForm();
        }

        private void AssignPortModeControl(int portNumber, SignalFlows signalFlow)
        {
            AutoEventAssignerControl portModeControl = new($"{signalFlow}VtlGenFuncBlacklightPortModeControl", AssignerRegularity.GenericFunction, portNumber, MinVtlCount);
            portModeControl.DisplayChanged += OnPortModeChanged;
            Assigner.TheAssigner.AssignByName(portModeControl, "ConfiguredBlacklightPortMode", AssignerRegularity.GenericFunction, portNumber, MinVtlCount, AssignerFunctionLocation.OnlyLocal);
        }

        private void UpdateMinMax(bool force)
        {
            // A null highest routed number is treated as zero, so the lower bound falls back to
            // MinVtlCount. For example, if VTL 7 is routed and the maximum is 16, the range
            // becomes 7..16 and the count cannot be set below 7.
            ushort highestRouted = highestRoutedReporter.NumberOfHighestRoutedVtl ?? MinVtlCount;
            var maxVtls = maxVtlsReporter.MaximumVtls;
            var haveUpdates = false;
            if (currentMin != highestRouted) {
                currentMin = highestRouted;
                haveUpdates = true;
            }
            if (currentMax != maxVtls) {
                currentMax = maxVtls;
                haveUpdates = true;
            }
            // Event handlers pass false, so a notification that changes neither bound does no
            // work.
            if (!force && !haveUpdates) {
                return;
            }

            Trace.TraceEvent(TraceEventType.Verbose, MinVtlCount, $"Setting grouped min max for VTL to {currentMin} and {currentMax} (value: {CurrentIntValue}).");
            SetGroupedMinMax(currentMin, currentMax);
        }

        /// <summary>
        /// The prefix is "Output" whenever the Output flag is set, even if other flags are also
        /// set. Any other flow gives, for example, "InputBlacklightBridgeVirtualTieLineCount".
        /// </summary>
        private static FunctionId CreateFunctionId(int portNumber, SignalFlows signalFlow) => new($"{((signalFlow & SignalFlows.Output) == SignalFlows.Output ? "Output" : "Input")}BlacklightBridgeVirtualTieLineCount",
            AssignerRegularity.GenericFunction, portNumber, MinVtlCount);

        private void OnMaximumVtlsChanged(object sender, EventArgs e) => UpdateMinMax(false);

        private void OnHighestRoutedVtlChanged(object sender, EventArgs e) => UpdateMinMax(false);

        private void OnPortModeChanged(object sender, ValueEventArgs e)
        {
            // Only port mode enum values trigger the reset to MinVtlCount. Any other kind of value
            // change on the control is ignored.
            if (e is EnumValueEventArgs<BlacklightPortMode>)
            {
                RealValueEventArgs resetValue = new(MinVtlCount);
                SetValue(resetValue);
            }
        }
    }

    internal interface ViewTokenOutlineAttribute
    {
        void ReduceOptions(DatabaseSiteOutlineAttribute database, MemoryQueueOutlineAttribute queue);
    }
}
