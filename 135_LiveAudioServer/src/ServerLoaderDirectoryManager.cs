/*
 * Connects a live audio server's routing and status reporting to a composition container. MADI
 * ports get numbered, named route points, a fixed list of group names is supplied, and local
 * dual-domain routes are held back when there is no bandwidth headroom in their direction, with
 * the result summed up on the status bar. Lost port connections are reported together with the
 * port's configured mode, and two extension classes turn signal flows and addresses into display
 * text for those messages. The static port-mode tracker reacts to events only after SortStore has
 * run, and the abstract bootstrap component moves devices into and out of the "DDR" group as its
 * detectors report them configured or removed. Warnings for obsolete members are suppressed
 * throughout the file.
 */
#pragma warning disable 618
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace LiveAudioServer {
    internal static class MadiPortRoutingNames {
        /// <summary>
        /// Builds one names server per port from every routable input and output on the port's
        /// connector, then registers each of them as a routing source or destination. Names and
        /// registrations both use 1-based positions, so the third input is named with 3 and also
        /// registered as source 3; the two numberings must stay in step.
        /// </summary>
        private static void RegisterRoutePoints(
            RoutedDomainNamesServer.Factory factory, MainDspCorePrimaryMadiPortDriver port) {
            var context = new MadiPortContext(port);
            MadiConnector connector = port.MadiPortNetDomains.MadiConnector;
            RoutableDspCardInput[] inputs = connector.AllRoutableInputs;
            RoutableDspCardOutput[] outputs = connector.AllRoutableOutputs;
            RoutedDomainNamesServer server = factory.Build(context,
                inputs.Select((input, index) => NamedRoutePoint.BuildFromRoutable(input, index + 1)),
                outputs.Select((output, index) => NamedRoutePoint.BuildFromRoutable(output, index + 1)),
                null
            );
            // The counter starts again at 1 for outputs, so source and destination numbers are
            // independent ranges that each begin at 1.
            int number = 1;
            foreach (RoutableDspCardInput source in inputs) {
                server.RegisterRoutingSource(source, number++);
            }

            number = 1;
            foreach (RoutableDspCardOutput destination in outputs) {
                server.RegisterRoutingDest(destination, number++);
            }
        }

        /// <summary>
        /// Shared creation policy means the container hands the same instance to every importer, so
        /// one factory serves all ports.
        /// </summary>
        [PartCreationPolicy(CreationPolicy.Shared)]
        [Export(typeof(IControlsMadiPorts))]
        private sealed class MadiPortsController : IControlsMadiPorts {
            private readonly RoutedDomainNamesServer.Factory factory;

            [ImportingConstructor]
            private MadiPortsController([Import] RoutedDomainNamesServer.Factory factory) {
                this.factory = factory;
            }

            void IControlsMadiPorts.ProcessPort(MainDspCorePrimaryMadiPortDriver port) =>
                RegisterRoutePoints(factory, port);
        }

        /// <summary>
        /// Supplies per-port naming for the names server: host and port are stored 1-based, so a
        /// host with Index 0 and a port with IndexOnHost 1 give hostNumber 1 and portNumber 2.
        /// </summary>
        private class MadiPortContext : RoutedDomainNamesServer.IContext {
            private readonly AssignerRegularity regularity;
            private readonly int hostNumber;
            private readonly int portNumber;

            public MadiPortContext(MadiPortDriver port) {
                regularity = port.Host.Regularity;
                hostNumber = port.Host.Index + 1;
                portNumber = port.IndexOnHost + 1;
            }

            /// <summary>
            /// A port context has no subordinate servers, so this sequence is always empty.
            /// </summary>
            IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves {
                get {
                    yield break;
                }
            }

            /// <summary>
            /// Appends the index after a space, so name "Input" with index 3 becomes "Input 3",
            /// qualified by the host's regularity and the 1-based host and port numbers.
            /// </summary>
            FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int index) =>
                new FunctionId(name + " " + index, regularity,
                    hostNumber,
                    portNumber
                );
        }
    }

    /// <summary>
    /// Provides exactly three group names: the local host's grouping, the default device grouping
    /// and the literal "Configured Network IO".
    /// </summary>
    [Export(typeof(ISpecifiesGroupNames))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class GroupNamesSpecifier : ISpecifiesGroupNames {
        private readonly string[] groupNames;

        /// <summary>
        /// The names are read once, when the instance is built, so later changes to the local
        /// host's grouping are not picked up.
        /// </summary>
        private GroupNamesSpecifier() {
            groupNames = new[] {
                Singleton<PRIRORA.SolraLor.LocalHostProviderManager>.Instance.LocalHostProvider.HostGroupingId.GroupName,
                DeviceManager.DefaultGroupingId.GroupName, "Configured Network IO"
            };
        }

        IEnumerable<string> ISpecifiesGroupNames.GroupNames => groupNames;
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IInhibitsRouting))]
    internal sealed class DualDomainRouteInhibitor : IInhibitsRouting {
        private readonly PRIRORA.DualDomainRouting.Reporting.AggregatedDualDomainRoutesReporter routesReporter;
        private readonly PRIRORA.DualDomainRouting.Reporting.IReportsDualDomainResourcesUsage resourcesReporter;
        private readonly PRIRORA.SolraLor.HostID localHostId;
        /// <summary>
        /// Holds the direction of the most recently counted route; cleanup messages name only this
        /// direction, even when earlier routes in the batch ran the other way.
        /// </summary>
        private PRIRORA.SolraLor.SignalFlows lastSignalFlow;
        /// <summary>
        /// One entry per counted route, true when held back; routes skipped by the early checks add
        /// nothing, so they never affect the summary.
        /// </summary>
        private readonly List<bool> inhibitions = new List<bool>();

        [ImportingConstructor]
        private DualDomainRouteInhibitor(
            PRIRORA.DualDomainRouting.Reporting.AggregatedDualDomainRoutesReporter routesReporter,
            PRIRORA.DualDomainRouting.Reporting.AggregatedProjectedResourcesUsageReporter resourcesReporter) {
            this.routesReporter = routesReporter;
            this.resourcesReporter = resourcesReporter;
            localHostId = Singleton<PRIRORA.SolraLor.LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID;
        }

        public void HandlePrepare() {
            inhibitions.Clear();
        }

        /// <summary>
        /// Routes from other clients, routes that are not dual-domain with respect to this host and
        /// routes with no signal flow are let through without being counted.
        /// </summary>
        public bool IsRouteInhibited(Route route) {
            if (!route.ClientID.Equals(localHostId)) {
                return false;
            }

            if (!route.IsDualDomain(localHostId)) {
                return false;
            }

            PRIRORA.DualDomainRouting.Reporting.ResourcesUsage usage = resourcesReporter.Usage;
            PRIRORA.SolraLor.SignalFlows signalFlow = route.GetSignalFlowWithRespectToHost(localHostId);
            if (signalFlow == 0) {
                return false;
            }

            lastSignalFlow = signalFlow;
            // A source that is already routed needs no extra bandwidth, so it is counted as made
            // whatever the headroom is.
            if (routesReporter.SourceIsAlreadyRouted(route.Source.Address)) {
                inhibitions.Add(false);
                return false;
            }

            PRIRORA.DualDomainRouting.Reporting.BandwidthUsage bandwidth = usage.BandwidthUsageByDanteDirection[signalFlow];
            // The route is held back only when headroom for its direction is exactly zero; any
            // positive headroom lets it through.
            bool inhibited = bandwidth.Headroom == 0;
            inhibitions.Add(inhibited);
            return inhibited;
        }

        /// <summary>
        /// Builds both endpoint names with the domain as prefix, passed through the full set of
        /// display options, and shows a long-lived warning naming them.
        /// </summary>
        public void HandleInhibitedRoute(Route route) {
            string sourceName =
                route.Source.Address.ToDecoratedString(PRIRORA.SolraLor.DecoratedStringFlags.DomainAsPrefix).AttachComponent(
                    DisplayNameOptions());
            string destinationName =
                route.Destination.Address.ToDecoratedString(PRIRORA.SolraLor.DecoratedStringFlags.DomainAsPrefix).AttachComponent(
                    DisplayNameOptions());
            PRIRORA.StatusBarLib.StatusBar.SendMessage(new WarningMsgEventArgs(
                $"Route not made: {sourceName} to {destinationName}.", MsgAssignerArgs.StatusMessageDuration.Long));
        }

        /// <summary>
        /// Summarises the batch: no counted routes means no message; all made gives a status note;
        /// all held back or a mix gives a warning that stays on screen. For example, [false, true,
        /// false] produces the "Some routes" warning.
        /// </summary>
        public void HandleCleanup() {
            if (!inhibitions.Any()) {
                return;
            }

            if (inhibitions.All(inhibited => !inhibited)) {
                PRIRORA.StatusBarLib.StatusBar.SendMessage(
                    new StatusMsgEventArgs("All Dante dual-domain routes have been made.",
                        MsgAssignerArgs.StatusMessageDuration.Long));
                return;
            }

            if (inhibitions.All(inhibited => inhibited)) {
                PRIRORA.StatusBarLib.StatusBar.SendMessage(
                    new WarningMsgEventArgs(
                        $"No routes have been made: Insufficient Dante dual-domain {lastSignalFlow.AttachComponent()}.",
                        MsgAssignerArgs.StatusMessageDuration.Always));
                return;
            }

            PRIRORA.StatusBarLib.StatusBar.SendMessage(
                new WarningMsgEventArgs(
                    $"Some routes have not been made: Insufficient Dante dual-domain {lastSignalFlow.AttachComponent()}.",
                    MsgAssignerArgs.StatusMessageDuration.Always));
        }

        /// <summary>
        /// Combines all three display options, so dots become spaces, "(Compensated)" is shortened
        /// and a trailing " M" is dropped.
        /// </summary>
        private static AspectAttributeDirectoryManager DisplayNameOptions() =>
            AspectAttributeDirectoryManager.firstAddress |
            AspectAttributeDirectoryManager.rootLog |
            AspectAttributeDirectoryManager.namesMap;
    }

    public static class ConfigInvokerDirectoryManager {
        /// <summary>
        /// Maps source-to-destination to "outputs" and destination-to-source to "inputs"; any other
        /// value throws ArgumentOutOfRangeException.
        /// </summary>
        public static string AttachComponent(this PRIRORA.SolraLor.SignalFlows signalFlow) {
            switch (signalFlow) {
                case PRIRORA.SolraLor.SignalFlows.SourceToDestination:
                    return "outputs";
                case PRIRORA.SolraLor.SignalFlows.DestinationToSource:
                    return "inputs";
                default:
                    throw new ArgumentOutOfRangeException(
                        $"Only {PRIRORA.SolraLor.SignalFlows.SourceToDestination.ToString()} and {PRIRORA.SolraLor.SignalFlows.DestinationToSource.ToString()} currently handled, received {signalFlow.ToString()} instead.");
            }
        }
    }

    public static class AddinInvokerDirectoryManager {
        /// <summary>
        /// Applies each selected rewrite in a fixed order. With all three options, "Stage.Box 1
        /// (Compensated) M" becomes "Stage Box 1 (Compensated) M", then "Stage Box 1 (Comp) M",
        /// then "Stage Box 1 (Comp)".
        /// </summary>
        public static string AttachComponent(this string name, AspectAttributeDirectoryManager options) {
            if (options.ReplaceDomain(AspectAttributeDirectoryManager.firstAddress)) {
                name = name.Replace('.', ' ');
            }

            if (options.ReplaceDomain(AspectAttributeDirectoryManager.rootLog)) {
                name = name.Replace("(Compensated)", "(Comp)");
            }

            // The check is for the two characters " M", so the length minus 2 removes exactly that
            // suffix and leaves a name such as "Mic M2" unchanged.
            if (options.ReplaceDomain(AspectAttributeDirectoryManager.namesMap) && name.EndsWith(" M")) {
                name = name.Remove(name.Length - 2, 2);
            }

            return name;
        }

        /// <summary>
        /// Returns true only when every bit of flag is set in options.
        /// </summary>
        public static bool ReplaceDomain(this AspectAttributeDirectoryManager options,
            AspectAttributeDirectoryManager flag) => (options & flag) == flag;
    }

    internal static class ActivityEventArgsDirectoryManager {
        private static Model currentModel;
        /// <summary>
        /// Every U1 port starts in BLII mode until a control reports its configured mode.
        /// </summary>
        private static readonly Dictionary<int, BlacklightPortMode> portModes = AssignerRegularity.U1.AllRegulars().ToDictionary(
            portNumber => portNumber,
            portNumber => BlacklightPortMode.BLII
        );

        /// <summary>
        /// Guards currentModel and portModes, which are written from event handlers and read when a
        /// device status changes.
        /// </summary>
        private static readonly object syncRoot = new object();

        /// <summary>
        /// Captures the current model before subscribing, so a status event that arrives first
        /// already sees a model.
        /// </summary>
        public static void SortStore() {
            lock (syncRoot) {
                currentModel = Singleton<PRIRORA.AudioServer.SystemCapabilities.SystemModel>.Instance.CurrentModel;
            }

            Singleton<PRIRORA.AudioServer.SystemCapabilities.SystemModel>.Instance.ModelChanged +=
                OnModelChanged;
            PRIRORA.Blacklight.GenericControl.BlacklightPortFunctionsBuilder.BlacklightPortModeFunctionsBuilt += OnPortModeFunctionsBuilt;
            AudioEngine.Instance.BlacklightStatusPushHandler.BlacklightDeviceStatusChanged +=
                OnBlacklightDeviceStatusChanged;
        }

        private static void OnModelChanged(object sender, EventArgs args) {
            lock (syncRoot) {
                currentModel = Singleton<PRIRORA.AudioServer.SystemCapabilities.SystemModel>.Instance.CurrentModel;
            }
        }

        /// <summary>
        /// Runs once: it unsubscribes itself first, then creates one control per U1 port, binds it
        /// to that port's configured-mode function through the assigner and stores each displayed
        /// mode change.
        /// </summary>
        private static void OnPortModeFunctionsBuilt(object sender, EventArgs args) {
            PRIRORA.Blacklight.GenericControl.BlacklightPortFunctionsBuilder.BlacklightPortModeFunctionsBuilt -= OnPortModeFunctionsBuilt;
            foreach (int regular in AssignerRegularity.U1.AllRegulars()) {
                // Each lambda captures its own copy of the port number, so every control updates
                // its own entry.
                int portNumber = regular;
                var control = new PRIRORA.AssignerLib.AutoEventAssignerControl("ConfiguredBlacklightPortMode",
                    AssignerRegularity.U1, portNumber, 0);
                control.DisplayChanged += (controlSender, valueArgs) =>
                    StorePortMode(valueArgs, portNumber);
                PRIRORA.AssignerLib.Assigner.TheAssigner.AssignById(control.Id, AssignerControlLocation.RestfulApi,
                    new FunctionId("ConfiguredBlacklightPortMode", AssignerRegularity.U1, portNumber, 0), AssignerFunctionLocation.ClientApi
                );
            }
        }

        private static void StorePortMode(ValueEventArgs args, int portNumber) {
            // Changes that do not carry a port-mode enum value are ignored and leave the stored
            // mode as it was.
            if (!(args is EnumValueEventArgs<BlacklightPortMode> modeArgs)) {
                return;
            }

            lock (syncRoot) {
                portModes[portNumber] = modeArgs.EnumValue;
            }
        }

        /// <summary>
        /// Reports a lost connection only for devices of type BlacklightIi, and only once a model
        /// is known.
        /// </summary>
        private static void OnBlacklightDeviceStatusChanged(object sender, PRIRORA.Blacklight.BlacklightDeviceStatusEventArgs args) {
            if (args?.BlacklightDeviceStatus == null) {
                return;
            }

            PRIRORA.Blacklight.BlacklightDeviceStatus status = args.BlacklightDeviceStatus;
            if (status.DeviceType != BlacklightDeviceType.BlacklightIi) {
                return;
            }

            // The device index is 0-based and portModes is keyed 1-based, so index 0 maps to port
            // 1.
            int portNumber = status.BlacklightPortIndex + 1;
            string modeName;
            lock (syncRoot) {
                if (currentModel == Model.Unknown) {
                    return;
                }

                // Ports above 1 are reported only on the three listed models; for example, port 2
                // on any other model produces no message.
                if (portNumber > 1 && currentModel != Model.PRIRORADante16 &&
                    currentModel != Model.PRIRORADante32 && currentModel != Model.PRIRORADnt64) {
                    return;
                }

                modeName = portModes[portNumber] == BlacklightPortMode.XLight ? "X-Light" : "BLII";
            }

            // The message is built outside the lock, so the status bar call does not hold
            // syncRoot.
            PRIRORA.StatusBarLib.StatusBar.SendMessage(new WarningMsgEventArgs(
                $"{modeName} Port {portNumber} {status.DspCoreRedundancyRank} connection lost.", MsgAssignerArgs.StatusMessageDuration.Long
            ));
        }
    }

    /// <summary>
    /// Keeps dual-domain devices grouped: a device reported as configured goes into the "DDR"
    /// group, and a device that no detector still considers configured goes back to the group for
    /// discovered devices.
    /// </summary>
    internal abstract class QueueStreamDirectoryManager : ServerBootstrapComponent {
        public const string variableCacheAndfirstAddress = @"DDR";
        private readonly PRIRORA.SolraLor.Domains.DomainsManager domainsManager;

        private readonly PRIRORA.DualDomainRouting.ConfiguredDeviceDetector[]
            detectors;

        /// <summary>
        /// Tracks the devices this component has placed in the "DDR" group; it also serves as the
        /// lock object for every group change.
        /// </summary>
        private readonly HashSet<PRIRORA.TempestDante.IODevice.DanteDeviceDriver> groupedDevices =
            new HashSet<PRIRORA.TempestDante.IODevice.DanteDeviceDriver>();

        protected QueueStreamDirectoryManager(PRIRORA.SolraLor.Domains.DomainsManager domainsManager,
            IEnumerable<PRIRORA.DualDomainRouting.ConfiguredDeviceDetector>
                detectors) {
            this.domainsManager = domainsManager;
            this.detectors =
                detectors.ToArray();
            // Subscribes to every detector, so each of them can move devices into or out of the
            // group.
            foreach (PRIRORA.DualDomainRouting.ConfiguredDeviceDetector detector in this.detectors) {
                detector.DetectedConfiguredDevice += OnDetectedConfiguredDevice;
                detector.DeviceConfigurationChanged += OnDeviceConfigurationChanged;
                detector.PreConfiguredDeviceRemoved += OnPreConfiguredDeviceRemoved;
            }
        }


        /// <summary>
        /// True when at least one detector considers the device configured; false when there are no
        /// detectors.
        /// </summary>
        protected bool CloneView(PRIRORA.TempestDante.IODevice.DanteDeviceDriver device) {
            return detectors.Any(detector => detector.DeviceIsConfigured(device));
        }

        /// <summary>
        /// Iterates a copy because CopyNetwork removes devices from the set during the loop.
        /// </summary>
        protected virtual void InsertFile() {
            lock (groupedDevices) {
                foreach (PRIRORA.TempestDante.IODevice.DanteDeviceDriver device in
                    groupedDevices.ToArray().Where(IsNotConfigured)) {
                    CopyNetwork(device);
                }
            }
        }

        /// <summary>
        /// Devices already in the set are skipped, so a repeated report does not reassign them.
        /// After adding a device, the whole set is re-checked, so a device that no detector
        /// considers configured is moved back out at once.
        /// </summary>
        protected void NavigateAssembly(PRIRORA.TempestDante.IODevice.DanteDeviceDriver device) {
            lock (groupedDevices) {
                if (groupedDevices.Contains(device)) {
                    return;
                }

                domainsManager.AssignToGroup(device.NetHost.Address,
                    new PRIRORA.SolraLor.Groups.GroupingID(variableCacheAndfirstAddress));
                groupedDevices.Add(device);
                InsertFile();
            }
        }

        /// <summary>
        /// Only devices this component grouped are moved back, so devices it never added keep their
        /// current group.
        /// </summary>
        protected void CopyNetwork(PRIRORA.TempestDante.IODevice.DanteDeviceDriver device) {
            lock (groupedDevices) {
                if (!groupedDevices.Contains(device)) {
                    return;
                }

                groupedDevices.Remove(device);
                domainsManager.AssignToGroup(device.NetHost.Address,
                    PRIRORA.TempestDante.IODevice.GroupingIdsProvider.Instance.GetGroupingId(PRIRORA.IODevice.DeviceOrigin.Discovered));
            }
        }

        /// <summary>
        /// Overridable handlers let derived components change how detection, configuration changes
        /// and removals are handled; by default the first two group the device and removal ungroups
        /// it.
        /// </summary>
        protected virtual void UncheckBookmark(object sender,
            PRIRORA.DualDomainRouting.ConfiguredDualDomainDeviceEventArgs args) {
            NavigateAssembly(args.DanteDevice);
        }

        protected virtual void FormatView(object sender,
            PRIRORA.DualDomainRouting.ConfiguredDualDomainDeviceEventArgs args) {
            NavigateAssembly(args.DanteDevice);
        }

        protected virtual void ToggleAssembly(object sender, PRIRORA.TempestDante.IODevice.DanteDeviceEventArgs args) {
            CopyNetwork(args.DanteDevice);
        }

        private void OnDetectedConfiguredDevice(object sender,
            PRIRORA.DualDomainRouting.ConfiguredDualDomainDeviceEventArgs args) => UncheckBookmark(sender, args);

        private void OnDeviceConfigurationChanged(object sender,
            PRIRORA.DualDomainRouting.ConfiguredDualDomainDeviceEventArgs args) => FormatView(sender, args);

        private void OnPreConfiguredDeviceRemoved(object sender, PRIRORA.TempestDante.IODevice.DanteDeviceEventArgs args) => ToggleAssembly(sender, args);

        private bool IsNotConfigured(PRIRORA.TempestDante.IODevice.DanteDeviceDriver device) =>
            !CloneView(device);
    }
}
