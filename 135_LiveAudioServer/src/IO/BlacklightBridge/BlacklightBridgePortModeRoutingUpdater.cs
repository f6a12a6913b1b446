/*
 * Two types react to blacklight port state: a shared updater that unmakes routes belonging to a
 * port's old mode whenever that port's configured mode changes, and a VTL count function made per
 * port and signal flow. The updater hooks every primary port driver's mode event once the drivers
 * are built, keeps the last mode of each port in a dictionary, and on a change removes dual-domain
 * routes and the port's local MADI routes as the old mode requires. The count function keeps a
 * grouped range that runs from the highest routed VTL up to the permitted maximum. It follows both
 * reporters, raises CountChanged instead of writing to hardware, and resets its value to zero when
 * the port mode control's display changes.
 */
namespace LiveAudioServer.IO.BlacklightBridge
{
    using PRIRORA.AssignerLib;
    using PRIRORA.Blacklight;
    using PRIRORA.Blacklight.Bridge;
    using PRIRORA.BlacklightIIBridge.DualDomain.Reporting;
    using PRIRORA.BulkIO;
    using PRIRORA.DanteBulkIO.Reporting;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.DualDomainRouting.Reporting;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform.Composition;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using AssignerRegularity = PRIRORA.NetworkTypes.AssignerRegularity;

    /// <summary>
    /// Created once by composition at server bootstrap, and one shared instance tracks a separate
    /// previous mode for each port whose mode event it handles.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class BlacklightBridgePortModeRoutingUpdater : ServerBootstrapComponent
    {
        /// <summary>
        /// Holds the last known port mode for the blacklight port this instance is updating dual-domain routes for.
        /// </summary>
        private BlacklightPortMode previousBlacklightPortMode;

        /// <summary>
        /// Holds the last known port mode of each blacklight port, keyed by port number.
        /// </summary>
        private readonly Dictionary<int, BlacklightPortMode> previousBlacklightPortModesByPort = new Dictionary<int, BlacklightPortMode>();

        /// <summary>
        /// Holds the blacklight port drivers manager that is used to get the single blacklight port's single main DSP primary that has the bridge on it.
        /// </summary>
        private readonly BlacklightPortDriversManager blacklightPortDriversManager;

        /// <summary>
        /// Holds the dual-domain routes reporter used to get a collection of the dual-domain routes.
        /// </summary>
        private readonly AggregatedDualDomainRoutesReporter aggregatedDualDomainRoutesReporter;

        /// <summary>
        /// The manager's method is given the handler so that the mode events are hooked only once
        /// the primary port drivers exist, since the handler walks AllPrimaryBlacklightPortDrivers.
        /// </summary>
        [ImportingConstructor]
        private BlacklightBridgePortModeRoutingUpdater(BlacklightPortDriversManager blacklightPortDriversManager, AggregatedDualDomainRoutesReporter aggregatedDualDomainRoutesReporter)
        {
            this.blacklightPortDriversManager = blacklightPortDriversManager;
            this.aggregatedDualDomainRoutesReporter = aggregatedDualDomainRoutesReporter;

            // All routing work in this class starts from the mode events that this registration
            // subscribes to; nothing else calls ChangeMode.
            this.blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(this.OnPrimaryBlacklightPortDriversCreated);
        }

        /// <summary>
        /// Holds the trace source for this class
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource(
            "LiveAudioServer.IO.BlacklightBridge.BlacklightBridgePortModeRoutingUpdater",
            SourceLevels.Warning);

        /// <summary>
        /// Each primary port driver gets exactly one subscription per call, so if the drivers-built
        /// handler ran twice every mode change would reach ChangeMode twice. The second call then
        /// finds the previous mode equal to the new one and returns early.
        /// </summary>
        private void OnPrimaryBlacklightPortDriversCreated(object sender, EventArgs e)
        {
            // Every primary port's mode event feeds the same handler, which keeps a previous mode
            // per port number.
            foreach (PrimaryBlacklightPortDriver primaryBlacklightPortDriver in this.blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                // Keep track of changes to port modes
                primaryBlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += this.OnBlacklightPortModeChanged;
            }
        }

        /// <summary>
        /// Removes the routes that belonged to the previous mode when the mode changes.
        /// </summary>
        private void ChangeMode(BlacklightPortMode newBlacklightPortMode, int portNumber)
        {
            // Only Bridge, Concentrator and Isolated are accepted as targets, so None can be
            // stored only as the dictionary's missing-entry default, never written by this method.
            PriroraAssert.Assert(
                newBlacklightPortMode == BlacklightPortMode.Bridge ||
                newBlacklightPortMode == BlacklightPortMode.Concentrator ||
                newBlacklightPortMode == BlacklightPortMode.Isolated);

            // The lookup writes straight into the shared field. For a port with no entry yet,
            // TryGetValue leaves the enum's default value there, and that value then picks the
            // branch below.
            this.previousBlacklightPortModesByPort.TryGetValue(portNumber, out this.previousBlacklightPortMode);

            // A repeated event for a mode the port already has changes nothing and leaves the
            // dictionary as it was.
            if (this.previousBlacklightPortMode == newBlacklightPortMode)
            {
                return;
            }

            // Concentrator mode only has routes local to the port, so only those are unmade.
            if (this.previousBlacklightPortMode.IsConcentratorMode())
            {
                this.RemoveLocalRoutesForPort(portNumber);
            }
            else if (this.previousBlacklightPortMode.IsBridgeMode())
            {
                // Leaving bridge mode unmakes every reported dual-domain route, not just those
                // tied to this port, and only then the port's local routes. For example, with port
                // 2 going from Bridge to Isolated and DDR routes on ports 1 and 2, all of them are
                // unmade, then port 2's MADI domain routes, and Isolated is stored for port 2.
                this.RemoveDdrRoutes();
                this.RemoveLocalRoutesForPort(portNumber);
            }
            else
            {
                // No routes are removed in this branch.
                PriroraAssert.Assert(this.previousBlacklightPortMode == BlacklightPortMode.None);
            }

            // The field and the per-port entry are both set to the new mode after any removal, so
            // a failed unmake still counts as a completed mode change.
            this.previousBlacklightPortMode = newBlacklightPortMode;
            // Writing through the indexer adds the port on its first change and overwrites it
            // afterwards.
            this.previousBlacklightPortModesByPort[portNumber] = newBlacklightPortMode;
        }

        /// <summary>
        /// Event handler to change the mode for this instance
        /// </summary>
        private void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            // Events whose arguments are not BlacklightPortModeEventArgs are ignored, because the
            // port number and new mode come only from that type.
            if (e is BlacklightPortModeEventArgs blacklightPortModeEventArgs)
            {
                this.ChangeMode(blacklightPortModeEventArgs.EnumValue, blacklightPortModeEventArgs.PortNumber);
            }
        }

        /// <summary>
        /// Each reported route is looked up in the route database by source and destination
        /// address, and reported routes that the database has no entry for are dropped before
        /// unmaking.
        /// </summary>
        private void RemoveDdrRoutes()
        {
            Route[] routes = this.aggregatedDualDomainRoutesReporter
                .Routes
                .Select(r => RouteDatabase.Instance.GetRoute(r.Source.Address, r.Destination.Address))
                .WhereNotNull()
                .ToArray();

            // With nothing to unmake, the method returns before any trace line or routing server
            // call.
            if (routes.Length == 0)
            {
                return;
            }

            Trace.TraceInformation($"Starting to unmake {routes.Length} dual-domain route(s) in advance of the configured blacklight port mode changing.");

            // All routes go to the routing server in one call. If any result is not Successful,
            // one error is traced and the method carries on, with no retry and no detail on which
            // route failed.
            if (Router.Instance.RoutingServer.UnmakeRoutes(routes, "RemoveDdrRoutes").Any(r => r.Value != Result.Successful))
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Failed to unmake all DDR routes.");
            }

            Trace.TraceInformation("Finished unmaking dual-domain route(s) in advance of the configured blacklight port mode changing.");
        }

        /// <summary>
        /// Local routes are found through the main DSP primary driver for the port, taken from the
        /// port drivers manager by port number.
        /// </summary>
        private void RemoveLocalRoutesForPort(int portNumber)
        {
            PrimaryBlacklightPortDriver port = this.blacklightPortDriversManager.GetMainDspPrimaryBlacklightPortDriver(portNumber);

            // The port number is assumed to map to a main DSP primary driver; the dereference
            // below runs whether or not this assertion holds.
            PriroraAssert.Assert(port != null);

            // Only MADI port drivers of the MainDspCorePrimaryMadiPortDriver type count. For each
            // one, every route inside its net slot's domain is unmade in both the input and output
            // directions.
            port
                .MadiOnBlacklight
                .PrimaryMadiPortDrivers
                .OfType<MainDspCorePrimaryMadiPortDriver>()
                .Select((MainDspCorePrimaryMadiPortDriver p) => p.MadiPortNetDomains)
                .ForEach(
                    (MadiPortNetDomains m) => Router
                        .Instance
                        .RoutingServer
                        .UnmakeAllRoutesWithinDomain(
                            m.NetSlot.Address,
                            IoStyle.InputAndOutput,
                            "RemoveLocalRoutes"));
        }
    }

    /// <summary>
    /// One instance exists per blacklight port and signal flow, exposing a knob-style integer count
    /// of virtual tie lines that is stored in the project show file and cannot be grouped or
    /// linked.
    /// </summary>
    public class BlacklightBridgeVirtualTieLineCountIntGenericFunction :
        IntRealGenericFunction,
        IProvidesBlacklightBridgeVirtualTieLineCount,
        IProvidesVirtualTieLineCount
    {
        /// <summary>
        /// Zero is the base minimum, the fallback when no VTL is routed, and the value the count is
        /// reset to on a port mode change.
        /// </summary>
        private const ushort MinimumVtls = 0;

        private readonly BlacklightBridgeMaxPermittedVtlsReporter maximumRoutedVtlsReporter;

        private readonly HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlReporter;

        private uint groupMinimum;

        private uint groupMaximum;

        /// <summary>
        /// The base range is fixed from the maximum reported at construction time. Later changes in
        /// the maximum only move the grouped range.
        /// </summary>
        public BlacklightBridgeVirtualTieLineCountIntGenericFunction(int blacklightPortNumber, SignalFlows signalFlows, BlacklightBridgeMaxPermittedVtlsReporter maximumRoutedVtlsReporter, HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlReporter)
            : base(new RealValueEventArgs(), MinimumVtls, maximumRoutedVtlsReporter.MaximumVtls, double.NaN, double.NaN, false)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Creating function for blacklight port {0} with VTL count min {1} and max {2}", blacklightPortNumber, MinimumVtls, maximumRoutedVtlsReporter.MaximumVtls);

            this.maximumRoutedVtlsReporter = maximumRoutedVtlsReporter;
            this.highestRoutedVtlReporter = highestRoutedVtlReporter;

            // Group functions by range
            this.groupMinimum = 0;
            // The grouped fields start at zero and the current maximum, so the forced update below
            // still calls SetGroupedMinMax even when neither value differs.
            this.groupMaximum = this.maximumRoutedVtlsReporter.MaximumVtls;

            // The identifier is built from the port number and the signal flow, and is shared by
            // the knob function created below.
            FunctionId functionId = GetFunctionId(blacklightPortNumber, signalFlows);

            this.SetFunctions(
                new KnobGenericAssignerFunction(
                    functionId,
                    DisplayAs.UnformattedDisplayInput,
                    TrimmedFullYamstomeNames,
                    this,
                    pageScope: false,
                    scaleType: ScaleType.Default,
                    minimumValue: double.NaN,
                    maximumValue: double.NaN,
                    stepSize: 1,
                    displayUnits: DisplayUnits.Unitless,
                    linkBehaviour: KnobGenericAssignerFunction.LinkBehaviour.Unlinkable,
                    showHwyInspectorDefaults: false),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ProjectCfgShow),
                new NoGenericGrouping(this));

            // Both reporter events lead to an unforced range update, so SetGroupedMinMax is called
            // only when a bound really moves.
            this.maximumRoutedVtlsReporter.MaximumVtlsChanged += this.OnMaximumVtlsChanged;
            this.highestRoutedVtlReporter.NumberOfHighestRoutedVtlChanged += this.OnNumberOfHighestRoutedVtlChanged;

            // Trigger an update to initialize the group min max
            this.UpdateGroupMinMaxAndSetValueToCurrentValueIfRequired(true);

            // This is set up last, after the functions and ranges exist, so a mode display change
            // can safely reset the value.
            this.ConfigureConfiguredBlacklightPortModeAssignerControl(blacklightPortNumber, signalFlows);
        }

        void ConfigureConfiguredBlacklightPortModeAssignerControl(int blacklightPortNumber, SignalFlows signalFlows)
        {
            // The signal flow is part of the control name, so the input and output functions for
            // one port get distinct controls.
            AutoEventAssignerControl configuredBlacklightPortModeAssignerControl = new AutoEventAssignerControl($"{signalFlows}VtlGenFuncBlacklightPortModeControl", AssignerRegularity.BlacklightPort, blacklightPortNumber, 0);
            configuredBlacklightPortModeAssignerControl.DisplayChanged += this.BlacklightPortModeChanged;
            // Binding to the ConfiguredBlacklightPortMode function for this port makes the
            // control's DisplayChanged follow that port's mode.
            Assigner.TheAssigner.AssignByName(configuredBlacklightPortModeAssignerControl, "ConfiguredBlacklightPortMode", AssignerRegularity.BlacklightPort, blacklightPortNumber, 0, AssignerFunctionLocation.Hardware);
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("LiveAudioServer.IO.BlacklightBridge.BlacklightBridgeVirtualTieLineCountIntGenericFunction",
            SourceLevels.Information);

        /// <summary>
        /// The three strings are this function's names, passed to the knob function in the
        /// constructor.
        /// </summary>
        private static readonly string[] TrimmedFullYamstomeNames = { "BVC", "BLIIB VTL count", "Blacklight II Bridge Virtual Tie Lines Count" };

        /// <summary>
        /// Gets the blacklight port number that this function is assigned to.
        /// </summary>
        public int BlacklightPortNumber => GenericAssignerFunction.Regular;

        /// <summary>
        /// Raised from UpdateHardware, so listeners hear about every value the base class would
        /// otherwise push to hardware.
        /// </summary>
        public event EventHandler CountChanged;

        // Implements IProvidesVirtualTieLineCount
        ushort IProvidesVirtualTieLineCount.Count => (ushort)this.CurrentIntValue;

        /// <summary>
        /// The null-conditional call makes raising safe when no listener is attached.
        /// </summary>
        protected void OnCountChanged()
        {
            this.CountChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when a function needs to be updated on the assignable control (i.e. the hardware).
        /// Raises <see cref="CountChanged"/> instead of updating the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, $"UpdateHardware received for port {this.BlacklightPortNumber}");
            this.OnCountChanged();
        }

        private void BlacklightPortModeChanged(object sender, ValueEventArgs e)
        {
            // Only enum display changes for the port mode reset the count; other value kinds are
            // ignored.
            if (e is EnumValueEventArgs<BlacklightPortMode>)
            {
                // The reset is marked as coming from hardware, and the mode value itself is never
                // read, so any mode change sets the count back to zero.
                this.SetValue(new RealValueEventArgs(MinimumVtls), false, FunctionNewValueOrigin.OnHardware);
            }
        }

        /// <summary>
        /// Update the group minimum and maximum for the function to reflect the maximum VTLs allowed
        /// and the highest routed VTLs
        /// </summary>
        /// <param name="forceEventOnMinMax">Whether to set the grouped min/max even if it has not changed</param>
        private void UpdateGroupMinMaxAndSetValueToCurrentValueIfRequired(bool forceEventOnMinMax)
        {
            // A null highest routed VTL counts as zero. For example, with VTL 5 routed and a
            // maximum of 32, the grouped range becomes 5 to 32.
            ushort highestRoutedVtl = this.highestRoutedVtlReporter.NumberOfHighestRoutedVtl ?? MinimumVtls;
            uint maximumVtls = this.maximumRoutedVtlsReporter.MaximumVtls;
            bool minMaxChanged = false;

            if (this.groupMinimum != highestRoutedVtl)
            {
                this.groupMinimum = highestRoutedVtl;
                minMaxChanged = true;
            }

            if (this.groupMaximum != maximumVtls)
            {
                this.groupMaximum = maximumVtls;
                minMaxChanged = true;
            }

            // Early out if nothing has changed
            if (forceEventOnMinMax == false && minMaxChanged == false)
            {
                return;
            }

            Trace.TraceEvent(TraceEventType.Verbose, 0, $"Setting grouped min max for VTL to {this.groupMinimum} and {this.groupMaximum} (value: {this.CurrentIntValue}).");

            // Called on every forced update and on any real change to either bound; the current
            // value is only traced here, not changed.
            this.SetGroupedMinMax(this.groupMinimum, this.groupMaximum);
        }

        private static FunctionId GetFunctionId(int blacklightPortNumber, SignalFlows signalFlows)
        {
            // The Output flag wins, so a value holding both flags produces the Output identifier;
            // any value without Output is named Input.
            return new FunctionId(((signalFlows & SignalFlows.Output) == SignalFlows.Output ? "Output" : "Input") + "BlacklightBridgeVirtualTieLineCount", AssignerRegularity.BlacklightPort, blacklightPortNumber, 0);
        }

        private void OnMaximumVtlsChanged(object sender, EventArgs e)
        {
            this.UpdateGroupMinMaxAndSetValueToCurrentValueIfRequired(false);
        }

        private void OnNumberOfHighestRoutedVtlChanged(object sender, EventArgs e)
        {
            this.UpdateGroupMinMaxAndSetValueToCurrentValueIfRequired(false);
        }
    }
}
