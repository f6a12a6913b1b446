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
    /// <summary>
    /// Stored VTL count for one Blacklight II bridge port in one direction, bounded below by the
    /// highest routed VTL and above by the permitted maximum.
    /// </summary>
    public class DeploymentInvokerSymbolSite : IntRealGenericFunction, IProvidesBlacklightBridgeVirtualTieLineCount,
        IProvidesVirtualTieLineCount
    {
        // Members.  ----------------------------------------------------------
        private static readonly SeverityTraceSource Tracer =
            new("LiveAudioServer.DeploymentInvokerSymbolSite", SourceLevels.Information);

        /// <summary>
        /// Used both as the VTL floor and as the trailing identifier argument of the function and
        /// control IDs.
        /// </summary>
        private const ushort
            MinimumVtlCount = 0; // Artificial minimum.

        private static readonly string[] DisplayNames =
        {
            "BVC", "BLIIB VTL count",
            "Blacklight II Bridge Virtual Tie Lines Count"
        };

        private readonly BlacklightBridgeMaxPermittedVtlsReporter maxVtlsReporter;
        private readonly HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlReporter;
        /// <summary>
        /// Cached copies of the last applied limits, kept so that UpdateLimits can tell whether the
        /// range really changed.
        /// </summary>
        private uint minimumVtls;
        private uint maximumVtls;

        /// <summary>
        ///     Initializes a new instance of the <see cref="DeploymentInvokerSymbolSite"/> class.
        /// </summary>
        /// <param name="portNumber">Blacklight Port Number</param>
        /// <param name="signalFlow">Data direction (to / from bridge)</param>
        /// <param name="maxVtlsReporter">Source of the Max VTL reporter.</param>
        /// <param name="highestRoutedVtlReporter">Source of the highest routed VTL number.</param>
        public DeploymentInvokerSymbolSite(int portNumber, SignalFlows signalFlow,
            BlacklightBridgeMaxPermittedVtlsReporter maxVtlsReporter,
            HighestRoutedBlacklightBridgeVtlNumberReporter highestRoutedVtlReporter) : base(
            new RealValueEventArgs(), MinimumVtlCount, maxVtlsReporter.MaximumVtls)
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0,
                $"Creating function for blacklight port {portNumber} with VTL count min {MinimumVtlCount} and max {maxVtlsReporter.MaximumVtls}");

            this.maxVtlsReporter = maxVtlsReporter;
            this.highestRoutedVtlReporter = highestRoutedVtlReporter;
            // Seeded to match the base range given in the constructor call, so the first
            // UpdateLimits call sees no change and relies on forceUpdate.
            this.minimumVtls = MinimumVtlCount;
            this.maximumVtls = maxVtlsReporter.MaximumVtls;

            FunctionId functionID = CreateFunctionId(portNumber, signalFlow);

            //Generic Assigner Function.
            this.SetFunctions(new KnobGenericAssignerFunction(functionID,
                    DisplayAs.Slider, DisplayNames,
                    this, false, ScaleType.Linear, double.NaN, double.NaN),
                new ShowfileStorageGenericStorage(this,
                    GenericStorageProjectItemType.OtherSettings), //Generic Storage.
                new NoGenericGrouping(this)); //Generic Grouping.

            //Add actions to do when it changes.
            this.maxVtlsReporter.MaximumVtlsChanged += this.OnMaximumVtlsChanged;
            // Both reporters keep a reference to this instance through these handlers, and nothing
            // here unsubscribes, so it lives as long as the reporters.
            this.highestRoutedVtlReporter.NumberOfHighestRoutedVtlChanged += this.OnHighestRoutedVtlChanged;

            //Update momentarily - to set the initial values up for the DB.
            this.UpdateLimits(true);

            //Hook up the port mode control so the value resets when the mode changes.
            this.ReferencePortModeControl(portNumber, signalFlow);
        }

        /// <summary>Gets the number which matches the port on the active Blacklight.</summary>
        public int BlacklightPortNumber => base.GenericAssignerFunction.Regular;

        /// <summary>Raised when the value of VTLs changes.</summary>
        public event EventHandler? CountChanged;

        /// <summary>Gets the ushort version of the <c>CurrentIntValue</c>.</summary>
        ushort IProvidesVirtualTieLineCount.Count => (ushort)base.CurrentIntValue;

        protected void OnCountChanged()
        {
            // UpdateHardware routes through this event, so the hardware is only updated if
            // something is subscribed to CountChanged.
            this.CountChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Updates the physical hardware with this attribute/function value.</summary>
        /// <remarks>
        ///     The appropriate function *must* be invoked when this attribute is updated.
        ///     Otherwise the network representation and physical hardware representations
        ///     will be out of synch and the state of this Generic Function is 'UpdatePending'.
        /// </remarks>
        protected override void UpdateHardware()
        {
            Tracer.TraceEvent(TraceEventType.Verbose, 0,
                $"UpdateHardware received for port {this.BlacklightPortNumber}");

            //Let the update take place elsewhere.
            this.OnCountChanged();
        }

        /// <summary>Hooks this new Generic Function up to the control for port mode.</summary>
        /// <param name="portNumber">The port number to find the control for.</param>
        /// <param name="signalFlow">Data direction (to / from bridge)</param>
        private void ReferencePortModeControl(int portNumber, SignalFlows signalFlow)
        {
            // A new instance is created for the specific cardNumber (port) as there is a separate control for each.
            // As this is an "Auto Event" control, the state is automatically maintained on the client without requesting it from the server.  
            // Indeed, there is no mechanism to actually request its state from the server.
            AutoEventAssignerControl vtlGenFuncBlacklightPortModeControl = new(
                $"{signalFlow.ToString()}VtlGenFuncBlacklightPortModeControl",
                AssignerRegularity.StagedAfterFohTasks,
                portNumber, MinimumVtlCount);

            // Register a change event for when the port mode changes.
            vtlGenFuncBlacklightPortModeControl.DisplayChanged += this.OnPortModeChanged;

            // Assign control.
            Assigner.TheAssigner.AssignByName(vtlGenFuncBlacklightPortModeControl, "ConfiguredBlacklightPortMode",
                AssignerRegularity.StagedAfterFohTasks, portNumber, MinimumVtlCount,
                AssignerFunctionLocation.Control);
        }

        /// <summary>Updates the VTL limits from the reporters.</summary>
        /// <param name="forceUpdate">if set to <c>true</c> applies the limits even when they are unchanged.</param>
        private void UpdateLimits(bool forceUpdate)
        {
            //Grab the latest from the reporter.
            ushort minimumVtl = this.highestRoutedVtlReporter.NumberOfHighestRoutedVtl ??
                                MinimumVtlCount;
            // The lower limit comes from the highest routed VTL number, so the count cannot be
            // dialled below a line that is still in use; with nothing routed it falls back to 0.
            uint maximumVtl = this.maxVtlsReporter.MaximumVtls;
            bool changed = false;

            //Check for changes.
            if (this.minimumVtls != minimumVtl)
            {
                this.minimumVtls = minimumVtl;
                changed = true;
            }

            if (this.maximumVtls != maximumVtl)
            {
                this.maximumVtls = maximumVtl;
                changed = true;
            }

            //Trigger the grouped min max 
            if (!forceUpdate && !changed)
            {
                // Skipped only when neither limit moved and no force was requested, so a repeated
                // reporter event does not push an identical range again.
                return;
            }

            Tracer.TraceEvent(TraceEventType.Verbose, 0,
                $"Setting grouped min max for VTL to {this.minimumVtls} and {this.maximumVtls} (value: {base.CurrentIntValue}).");
            // Runs on every construction because forceUpdate is true there, even though the fields
            // were seeded with the same values and would not count as changed.
            base.SetGroupedMinMax(this.minimumVtls, this.maximumVtls);
        }

        private static FunctionId CreateFunctionId(int portNumber, SignalFlows signalFlow)
        {
            // Odd SignalFlows values map to "Output" and even ones to "Input"; for example 1 gives
            // "OutputBlacklightBridgeVirtualTieLineCount" and 0 gives
            // "InputBlacklightBridgeVirtualTieLineCount".
            return new FunctionId(
                (((sbyte)signalFlow & 1) == 1 ? "Output" : "Input") + "BlacklightBridgeVirtualTieLineCount",
                AssignerRegularity.StagedAfterFohTasks, portNumber, MinimumVtlCount);
        }

        /// <summary>Event hook for when the maximum VTLs change.</summary>
        private void OnMaximumVtlsChanged(object? sender, EventArgs e)
        {
            this.UpdateLimits(false);
        }

        /// <summary>Event hook for when the routing changes.</summary>
        private void OnHighestRoutedVtlChanged(object? sender, EventArgs e)
        {
            this.UpdateLimits(false);
        }

        /// <summary>Event hook for when the port mode changes.</summary>
        private void OnPortModeChanged(object? sender, EventArgs e)
        {
            // Only port-mode events reset the count; any other argument type on DisplayChanged is
            // ignored.
            if (e is not EnumValueEventArgs<BlacklightPortMode>)
            {
                return;
            }

            // A mode change always forces the VTL count back to 0, whatever the current limits
            // are.
            RealValueEventArgs vtlGenFuncBlacklightPortModeControlArguments = new(0d);

            // Set the Generic Function.
            this.SetValue(vtlGenFuncBlacklightPortModeControlArguments, false,
                FunctionNewValueOrigin.NotIdentified);
        }
    }
}
