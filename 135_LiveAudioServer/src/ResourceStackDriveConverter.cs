/*
 * Exposes one blacklight port and signal flow's virtual tie line count as an integer knob
 * function, and as a count for IProvidesVirtualTieLineCount consumers. The allowed range follows
 * two reporters. The lower bound is the highest VTL number currently routed, and the upper bound
 * is the maximum number permitted; either reporter's change event recomputes the range. A value
 * change reaches consumers through UpdateHardware, which raises CountChanged. An assigner control
 * tied to the port's configured mode resets the value to zero with Factory origin whenever that
 * mode's display changes.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.Blacklight.Bridge;
using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.DualDomainRouting;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace LiveAudioServer
{
    public class ResourceStackDriveConverter : IntRealGenericFunction, IProvidesBlacklightBridgeVirtualTieLineCount, IProvidesVirtualTieLineCount
    {
        /// <summary>
        /// This is the lower bound before the highest-routed reporter is consulted. The
        /// constructor's forced range update replaces it right away.
        /// </summary>
        private const ushort MinimumVtlCount = 0;
        private readonly BlacklightBridgeMaxPermittedVtlsReporter maxVtlsReporter;
        private readonly HighestRoutedBlacklightBridgeVtlNumberReporter highestVtlReporter;
        /// <summary>
        /// These hold the bounds last passed to SetGroupedMinMax, so that a change in either
        /// reporter can be detected.
        /// </summary>
        private uint currentMinimumVtls;
        private uint currentMaximumVtls;

        /// <summary>
        /// The base function starts with the range 0 up to MaximumVtls. The constructor then
        /// registers the assigner, storage and grouping functions, subscribes to both reporters,
        /// and connects the port-mode control.
        /// </summary>
        public ResourceStackDriveConverter(int portNumber, SignalFlows signalFlows, BlacklightBridgeMaxPermittedVtlsReporter maxPermittedVtlsReporter, HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlReporter) : base(new RealValueEventArgs(), 0.0, maxPermittedVtlsReporter.MaximumVtls, double.NaN, double.NaN)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, $"Creating function for blacklight port {portNumber} with VTL count min {MinimumVtlCount} and max {maxPermittedVtlsReporter.MaximumVtls}");
            maxVtlsReporter = maxPermittedVtlsReporter;
            highestVtlReporter = highestRoutedVtlReporter;
            currentMinimumVtls = MinimumVtlCount;
            currentMaximumVtls = maxPermittedVtlsReporter.MaximumVtls;
            FunctionId functionId = CreateFunctionId(portNumber, signalFlows);
            SetFunctions(new KnobGenericAssignerFunction(functionId, DisplayAs.Unsigned, FunctionNames, this), new ShowfileStorageGenericStorage(this), new NoGenericGrouping(this));
            maxVtlsReporter.MaximumVtlsChanged += OnMaximumVtlsChanged;
            highestVtlReporter.NumberOfHighestRoutedVtlChanged += OnHighestRoutedVtlChanged;
            // The update is forced so the grouped range is set once even when both reporter values
            // already match the cached bounds.
            UpdateGroupedMinMax(true);
            AssignPortModeControl(portNumber, signalFlows);
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("LiveAudioServer.IO.BlacklightBridge.BlacklightBridgeVirtualTieLineCountIntGenericFunction", SourceLevels.Information);

        private static readonly string[] FunctionNames = new string[3]
        {
            "BVC",
            "BLIIB VTL count",
            "Blacklight II Bridge Virtual Tie Lines Count"
        };

        /// <summary>
        /// The port number is read back from the assigner function's Regular, which comes from the
        /// FunctionId built for this port.
        /// </summary>
        public int BlacklightPortNumber => base.GenericAssignerFunction.Regular;

        /// <summary>
        /// The count is CurrentIntValue cast to ushort.
        /// </summary>
        ushort IProvidesVirtualTieLineCount.Count => (ushort)base.CurrentIntValue;
        public event EventHandler CountChanged;

        protected void RaiseCountChanged()
        {
            this.CountChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Nothing is written to hardware here. CountChanged is raised so that count consumers read
        /// Count again.
        /// </summary>
        protected override void UpdateHardware()
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, $"UpdateHardware received for port {BlacklightPortNumber}");
            RaiseCountChanged();
        }

        private void AssignPortModeControl(int portNumber, SignalFlows signalFlows)
        {
            // The control name includes the signal flow, for example
            // OutputVtlGenFuncBlacklightPortModeControl, so the two functions for one port get
            // separate controls.
            AutoEventAssignerControl autoEventAssignerControl = new AutoEventAssignerControl($"{signalFlows}VtlGenFuncBlacklightPortModeControl", AssignerRegularity.BlacklightPort, portNumber);
            autoEventAssignerControl.DisplayChanged += OnPortModeDisplayChanged;
            // The control is attached to the same port's ConfiguredBlacklightPortMode function, so
            // its DisplayChanged event fires when that mode changes.
            Assigner.TheAssigner.AssignByName(autoEventAssignerControl, "ConfiguredBlacklightPortMode", AssignerRegularity.BlacklightPort, portNumber, 0, AssignerFunctionLocation.Global);
        }

        private void UpdateGroupedMinMax(bool forceUpdate)
        {
            // A null highest-routed number counts as 0, so the lower bound falls to 0 when nothing
            // is routed. For example, with VTL 5 as the highest routed and a maximum of 16, the
            // range becomes 5 to 16.
            ushort highestRoutedVtl = highestVtlReporter.NumberOfHighestRoutedVtl.GetValueOrDefault();
            uint maximumVtls = maxVtlsReporter.MaximumVtls;
            bool flag = false;
            if (currentMinimumVtls != highestRoutedVtl)
            {
                currentMinimumVtls = highestRoutedVtl;
                flag = true;
            }
            if (currentMaximumVtls != maximumVtls)
            {
                currentMaximumVtls = maximumVtls;
                flag = true;
            }
            // When neither bound has changed and no update is forced, SetGroupedMinMax is skipped.
            if (forceUpdate || flag)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, $"Setting grouped min max for VTL to {currentMinimumVtls} and {currentMaximumVtls} (value: {base.CurrentIntValue}).");
                SetGroupedMinMax(currentMinimumVtls, currentMaximumVtls);
            }
        }

        private static FunctionId CreateFunctionId(int portNumber, SignalFlows signalFlows)
        {
            // Any flags value containing the Output bit gets the Output prefix, and every other
            // value gets Input. For example, Output on port 3 becomes
            // OutputBlacklightBridgeVirtualTieLineCount for regular 3.
            return new FunctionId(((signalFlows & SignalFlows.Output) == SignalFlows.Output ? "Output" : "Input") + "BlacklightBridgeVirtualTieLineCount", AssignerRegularity.BlacklightPort, portNumber);
        }

        /// <summary>
        /// This handler and the next both recompute the range without forcing it, so only a real
        /// change resets it.
        /// </summary>
        private void OnMaximumVtlsChanged(object sender, EventArgs e)
        {
            UpdateGroupedMinMax(false);
        }

        private void OnHighestRoutedVtlChanged(object sender, EventArgs e)
        {
            UpdateGroupedMinMax(false);
        }

        private void OnPortModeDisplayChanged(object sender, EventArgs e)
        {
            // Only port-mode enum events reset the value, and the reset is to 0 with Factory
            // origin.
            if (e is EnumValueEventArgs<BlacklightPortMode>)
            {
                RealValueEventArgs valueEventArgs = new RealValueEventArgs(0.0);
                SetValue(valueEventArgs, false, FunctionNewValueOrigin.Factory);
            }
        }
    }
}
