/*
 * Connects the Blacklight bridge ports of the MADI port range to the server through shared MEF
 * parts. One part pairs a max-permitted VTL reporter with a highest-routed VTL reporter for each
 * port and signal flow. Another builds each port's set of VTL addresses from the remote MADI
 * connectors, and a third serves per-port device names and relays their change events. Two
 * bootstrap components wait for the port drivers to be built and then react to each port's mode
 * change: one unmakes routes, and the other creates or purges Blacklight II device drivers when
 * JoinDirectory is set. The first three parts walk the ports with AssignerRegularityHelper over
 * Router.MadiPortRange.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BulkIO;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
namespace LiveAudioServer
{
    /// <summary>
    /// Exported as one shared instance that builds its whole lookup in the constructor, so later
    /// calls only read it.
    /// </summary>
    [Export(typeof(IProvidesBlacklightBridgeVirtualTieLineCountManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OutlineQueueMemoryResolver : IProvidesBlacklightBridgeVirtualTieLineCountManager
    {
        [ImportingConstructor]
        public OutlineQueueMemoryResolver(
            BlacklightBridgeMaxPermittedVtlsReporterManager maxPermittedVtlsReporterManager,
            HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedVtlReporterManager)
        {
            this.maxPermittedVtlsReporterManager = maxPermittedVtlsReporterManager;
            this.highestRoutedVtlReporterManager = highestRoutedVtlReporterManager;

            // Keyed by both port number and signal flow, so each port can hold up to two entries,
            // one per direction.
            signalFlowsToReportersMapOrStore = new LookupByIndexAndSignalFlows<TemplateLoaderMemoryResolver>();

            // Each regular port gets an Outbound attempt and an Inbound attempt. A failed attempt
            // leaves only that pair absent and does not stop the loop.
            foreach(int portNumber in AssignerRegularityHelper.AllRegulars(Router.MadiPortRange))
            {
                InitializeReporterAndStoreInMap(portNumber, SignalFlows.Outbound);
                InitializeReporterAndStoreInMap(portNumber, SignalFlows.Inbound);
            }
        }

        private static readonly SeverityTraceSource LogSource = new SeverityTraceSource("LiveAudioServer.OutlineQueueMemoryResolver");

        /// <summary>
        /// Returns whatever TryGetItem yields for the pair. Pairs that were skipped during
        /// construction because a reporter was missing have no stored item.
        /// </summary>
        public IProvidesBlacklightBridgeVirtualTieLineCount GetTieLineCountProvider(int portNumber, SignalFlows signalFlows)
        {
            return this.signalFlowsToReportersMapOrStore.TryGetItem(portNumber, signalFlows);
        }

        /// <summary>
        /// Both reporters must exist before anything is stored. The max reporter is fetched first,
        /// so when both are missing only its error is logged.
        /// </summary>
        private void InitializeReporterAndStoreInMap(int portNumber, SignalFlows signalFlows)
        {
            BlacklightBridgeMaxPermittedVtlsReporter maxReporter = this.maxPermittedVtlsReporterManager.GetReporter(portNumber, signalFlows);
            if (maxReporter == null)
            {
                // It's not clear yet whether vtl count reporting will be required for all Blacklight II devices. This
                // lets us handle the situation gracefully until Talberen has the functionality to apply custom codes to
                // BlacklightII devices.
                LogSource.TraceEvent(TraceEventType.Error, 0, String.Format("Unable to get BlacklightBridgeMaxPermittedVtlsReporter for blacklight port {0}, SignalFlows {1}", portNumber, signalFlows));
                return;
            }
            var routedReporter = this.highestRoutedVtlReporterManager.GetReporter(portNumber, signalFlows);
            if (routedReporter == null)
            {
                LogSource.TraceEvent(TraceEventType.Error, 0, String.Format("Unable to get HighestRoutedBlacklightBridgeVtlNumberReporter for blacklight port {0}, SignalFlows {1}", portNumber, signalFlows));
                return;
            }
            // Stored under the same port and flow key that GetTieLineCountProvider uses to read it
            // back.
            this.signalFlowsToReportersMapOrStore.Add(new TemplateLoaderMemoryResolver(portNumber, signalFlows, maxReporter, routedReporter), portNumber, signalFlows);
        }

        private readonly BlacklightBridgeMaxPermittedVtlsReporterManager maxPermittedVtlsReporterManager;
        private readonly HighestRoutedBlacklightBridgeVtlNumberReporterManager highestRoutedVtlReporterManager;
        private readonly LookupByIndexAndSignalFlows<TemplateLoaderMemoryResolver> signalFlowsToReportersMapOrStore;
    }

    /// <summary>
    /// Computes every port's address set once in the constructor, so the indexer only reads the
    /// array.
    /// </summary>
    [Export(typeof(IProvidesBlacklightBridgeVtlAddresses))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class StubListMemoryResolver : IProvidesBlacklightBridgeVtlAddresses
    {
        [ImportingConstructor]
        public StubListMemoryResolver(IProvidesLocalHost entry)
        {
            // The host provider must be non-null because every address takes its host ID from it.
            PriroraAssert.Assert(entry != null);

            // Connector indices are shifted by one to give port numbers, so indices 0, 1 and 2
            // become 1, 2 and 3.
            remoteMadiPortNumbers = AudioEngine.RemoteMadiConnectorIndices.Select(p => p + 1).ToArray();

            // Integer division spreads the connectors over the highest port number of the range,
            // and any remainder is dropped. For example, 16 connectors with a maximum of 2 give 8
            // per port, and 17 would also give 8.
            connectorsPerPort = remoteMadiPortNumbers.Length / AssignerRegularityHelper.Max(Router.MadiPortRange);

            // Slot positions come from ToIndex, the same mapping the indexer's callers must use.
            vtlAddressesByPort = new HashSet<Address>[AssignerRegularityHelper.NumRegulars(Router.MadiPortRange)];

            foreach (int portNumber in AssignerRegularityHelper.AllRegulars(Router.MadiPortRange))
            {
                vtlAddressesByPort[AssignerRegularityHelper.ToIndex(Router.MadiPortRange, portNumber)] = BuildVtlAddresses(entry, portNumber);
            }
        }

        /// <summary>
        /// The argument is the position ToIndex gives for a port, not the port number. An index
        /// outside the array throws IndexOutOfRangeException.
        /// </summary>
        public HashSet<Address> this[int index]
        {
            get { return vtlAddressesByPort[index]; }
        }

        /// <summary>
        /// Takes a slice of remote port numbers for the port by skipping ToIndex(port) times 8
        /// entries and then taking connectorsPerPort entries. With 8 per port, index 1 takes
        /// entries 8 to 15. Each entry becomes an address made of the local host ID, the range's
        /// sub host ID and the remote port number, and the HashSet collapses any duplicates.
        /// </summary>
        private HashSet<Address> BuildVtlAddresses(IProvidesLocalHost entry, int portNumber)
        {
            return new HashSet<Address>((
                ( from remotePort in remoteMadiPortNumbers.Skip(AssignerRegularityHelper.ToIndex(Router.MadiPortRange, portNumber) * 8)
                  .Take(connectorsPerPort) select new Address(
                  entry.LocalHost.Address.HostID,
                  (ushort)Router.MadiPortRange.ToSubHostId(),
                  (ushort)remotePort
                    )
                )
           ));
        }

        private readonly HashSet<Address>[] vtlAddressesByPort;
        private readonly int[] remoteMadiPortNumbers;
        private readonly int connectorsPerPort;
    }

    [Export(typeof(IProvidesBlacklightBridgeDeviceNames))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ResourceFactoryMemoryResolver : IProvidesBlacklightBridgeDeviceNames
    {
        [ImportingConstructor]
        public ResourceFactoryMemoryResolver()
        {
            // Keys are port numbers, not indices, and they decide which ports
            // GetAllDeviceNamesByPort lists in both of its modes.
            deviceNameReportersByPort = new Dictionary<int, PluginAttributeMemoryResolver>();

            foreach (int portNumber in AssignerRegularityHelper.AllRegulars(Router.MadiPortRange))
            {
                deviceNameReportersByPort[portNumber] = new PluginAttributeMemoryResolver(portNumber);
                // Every reporter's event goes to one handler, which re-raises it as
                // DeviceNameChanged from this object.
                deviceNameReportersByPort[portNumber].optionsDisposedAndgeneratorCache += OnReporterDeviceNameChanged;
            }
        }

        public string GetDeviceName(int portNumber)
        {
            // When JoinDirectory is true, names come from TeltanexTreeMemoryResolver instead of the
            // per-port reporters. The dictionary keys still define which ports are listed.
            if (TeltanexTreeMemoryResolver.JoinDirectory)
            {
                return TeltanexTreeMemoryResolver.LoadEditor(portNumber);
            }

            PluginAttributeMemoryResolver memory;
            // A port that is not in the dictionary returns null instead of throwing.
            if (deviceNameReportersByPort.TryGetValue(portNumber, out memory))
            {
                return memory.CurrentTextValue.TxtValue;
            }
            
            return null;
        }

        /// <summary>
        /// Builds a new dictionary on every call, so a caller can change the result without
        /// touching the stored reporters. The values follow the same JoinDirectory switch as
        /// GetDeviceName.
        /// </summary>
        public Dictionary<int, string> GetAllDeviceNamesByPort()
        {
            if (TeltanexTreeMemoryResolver.JoinDirectory)
            {
                return deviceNameReportersByPort.ToDictionary(
                    pair => pair.Key,
                    pair => TeltanexTreeMemoryResolver.LoadEditor(pair.Key));
            }

            return deviceNameReportersByPort.ToDictionary(
                pair => pair.Key,
                pair => pair.Value.CurrentTextValue.TxtValue);
        }

        /// <summary>
        /// Raised with this object as sender and the reporter's own event args, which carry the
        /// port value.
        /// </summary>
        public event EventHandler<IntValueEventArgs> DeviceNameChanged;

        private void OnReporterDeviceNameChanged(object sender, IntValueEventArgs e)
        {
            // Null args are dropped rather than forwarded to subscribers.
            if (e == null)
            {
                return;
            }

            OnDeviceNameChanged(e);
        }

        private void OnDeviceNameChanged(IntValueEventArgs e)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // handler list if a subscriber detaches in between.
            EventHandler<IntValueEventArgs> handler = DeviceNameChanged;

            if (handler != null)
                handler(this, e);
        }

        private readonly Dictionary<int, PluginAttributeMemoryResolver> deviceNameReportersByPort;
    }

    
    /// <summary>
    /// A bootstrap component that acts only through mode-change events and keeps no routing state
    /// of its own.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ActionAttributeMemoryResolver : IServerBootstrapComponent
    {
        [ImportingConstructor]
        private ActionAttributeMemoryResolver(
            BlacklightPortDriversManager blacklightPortDriversManager,
            AggregatedDualDomainRoutesReporter aggregatedDualDomainRoutesReporter,
            DomainsManager domainsManager, //Ensures initialization of this static object within the AudioServer object graph.
            RouteDatabase routeDatabase)
        {
            this.blacklightPortDriversManager = blacklightPortDriversManager;
            this.aggregatedDualDomainRoutesReporter = aggregatedDualDomainRoutesReporter;

            this.routeDatabase = routeDatabase;

            // Subscriptions wait for the drivers to exist, because AllPrimaryBlacklightPortDrivers
            // is read only inside OnPortDriversBuilt.
            this.blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        private static readonly SeverityTraceSource LogSource = new SeverityTraceSource("LiveAudioServer.ActionAttributeMemoryResolver");

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            // Every primary driver's configured mode is watched, so a mode change on any port
            // reaches UpdateRoutingForPortMode.
            foreach (PrimaryBlacklightPortDriver primaryBlacklightPortDriver in this.blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                primaryBlacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
            }
        }

        /// <summary>
        /// The port number matters only in Talberen mode. In Madi mode every reported DDR route is
        /// unmade, whichever port changed.
        /// </summary>
        private void UpdateRoutingForPortMode(BlacklightPortMode blacklightPortMode, int portNumber)
        {
            // Only Talberen and Madi are handled. Any other mode fails the assert and then falls into
            // the Madi branch.
            PriroraAssert.Assert(blacklightPortMode == BlacklightPortMode.Talberen || blacklightPortMode == BlacklightPortMode.Madi);

            if (blacklightPortMode == BlacklightPortMode.Talberen)
            {
                // The port number selects the main DSP driver. If there is none, the error is
                // logged and no routes are touched.
                PrimaryBlacklightPortDriver primaryBlacklightDriver = this.blacklightPortDriversManager.GetMainDspPrimaryBlacklightPortDriver(portNumber);
                if (primaryBlacklightDriver == null)
                {
                    LogSource.TraceEvent(TraceEventType.Error, 0, String.Format("There is no Main Dsp PrimaryBlacklightPortDriver for port {0}", portNumber));
                    return;
                }

                // OfType keeps only MainDspCorePrimaryMadiPortDriver entries, and for each one
                // every route within the domain at its net slot address is unmade.
                primaryBlacklightDriver.MadiOnBlacklight.PrimaryMadiPortDrivers
                    .OfType<MainDspCorePrimaryMadiPortDriver>().Select(p => p.MadiPortNetDomains).ForEach(madiPortNetDomains => Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(madiPortNetDomains.NetSlot.Address, "UpdateRoutingForPortDriver"));
            }
            else
            {
                // Each stored DDR route is unmade. OutputPortAlreadyUnMade counts as success, so
                // only other results are logged. Every route is unmade before the results are
                // checked.
                if (this.aggregatedDualDomainRoutesReporter.Routes
                    .Select(GetStoredRoute)
                    .WhereNotNull()
                    .Select(r => Router.Instance.RoutingServer.UnmakeRoute(r)).ToList().Any(r => r != Result.OutputPortAlreadyUnMade))
                {
                    // One error line covers any number of failed unmakes. The individual results
                    // are not logged.
                    LogSource.TraceEvent(TraceEventType.Error, 0, "Failed to unmake all DDR routes.");
                }
            }
        }

        private void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            // Args of any other type are ignored, so such an event changes no routing.
            BlacklightPortModeEventArgs blacklightPortModeEventArgs = e as BlacklightPortModeEventArgs;

            if (blacklightPortModeEventArgs != null)
            {
                UpdateRoutingForPortMode(blacklightPortModeEventArgs.EnumValue, blacklightPortModeEventArgs.PortNumber);
            }
        }

        /// <summary>
        /// Looks up the stored route by source and destination address. Null results are removed by
        /// the WhereNotNull that follows, so only stored routes are unmade.
        /// </summary>
        private Route GetStoredRoute(Route r)
        {
            return this.routeDatabase.GetRoute(r.Source.Address, r.Destination.Address);
        }

        private readonly BlacklightPortDriversManager blacklightPortDriversManager;
        private readonly AggregatedDualDomainRoutesReporter aggregatedDualDomainRoutesReporter;
        private readonly RouteDatabase routeDatabase;
    }

    
    /// <summary>
    /// Creates and purges Blacklight II device drivers as ports enter and leave Talberen mode.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ConditionLoaderMemoryResolver : IServerBootstrapComponent
    {
        [ImportingConstructor]
        private ConditionLoaderMemoryResolver(
            IBuildsDeviceDriversFromSettings deviceBuilder,
            DeviceClassification blacklightIIDeviceClassification,
            BlacklightPortDriversManager blacklightPortDriversManager,
            DomainsManager domainsManager,
            Purger purger//Ensures initialization of this static object within the AudioServer object graph.
            )
        {
            // When JoinDirectory is false, the constructor returns before storing anything or
            // subscribing, so the component never acts and its fields stay null.
            if (!TeltanexTreeMemoryResolver.JoinDirectory)
            {
                return;
            }

            this.deviceBuilder = deviceBuilder;
            this.blacklightIIDeviceClassification = blacklightIIDeviceClassification;
            this.blacklightPortDriversManager = blacklightPortDriversManager;
            this.domainsManager = domainsManager;
            this.deviceDestructionPurger = purger;

            // Subscribing last means every field is already set if OnPortDriversBuilt runs.
            this.blacklightPortDriversManager.AddPortDriversBuiltHandlerOrCall(OnPortDriversBuilt);
        }

        /// <summary>
        /// The index is turned back into a regular port number, so the device name matches what
        /// TeltanexTreeMemoryResolver.LoadEditor gives for that port. ResourceFactoryMemoryResolver
        /// uses the same source when JoinDirectory is set.
        /// </summary>
        private static DeviceSettings CreateDeviceSettings(DeviceClassification blacklightIIDeviceClassification, int port)
        {
            return new DeviceSettings(){
                Classification = blacklightIIDeviceClassification, 
                Name = TeltanexTreeMemoryResolver.LoadEditor(AssignerRegularityHelper.ToRegular(Router.MadiPortRange, port)), 
                WasAutodetected = false};

        }

        private void OnPortDriversBuilt(object sender, EventArgs e)
        {
            // The array has one slot per primary driver and is addressed by IndexInRange, so each
            // IndexInRange must be below the driver count.
            this.blacklightDevices = new DanteDeviceDriver[blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers.Length];

            foreach (PrimaryBlacklightPortDriver blacklightPortDriver in blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                //We assume that all devices are of type Normal (i.e. not surrogate), and that none are offline on load, since we have yet to connect a discovery browser.
                this.blacklightDevices[blacklightPortDriver.IndexInRange] = null;

                // Any driver's mode change reruns the check over all ports, not only the port that
                // changed.
                blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortModeChanged += OnBlacklightPortModeChanged;
            }

            // Runs once straight after the build, so ports already in Talberen mode get their devices
            // without waiting for a mode change.
            CheckAndCreateDevices();
        }

        /// <summary>
        /// This is idempotent. A Talberen port gets a driver only if its slot is empty. A non-Talberen
        /// port with a driver is moved back to the default group and purged, and the slot is
        /// cleared only if the purge succeeds. A failed purge therefore keeps the driver, and the
        /// purge is retried on the next call.
        /// </summary>
        private void CheckAndCreateDevices()
        {
            foreach (PrimaryBlacklightPortDriver blacklightPortDriver in blacklightPortDriversManager.AllPrimaryBlacklightPortDrivers)
            {
                if (blacklightPortDriver.ConfiguredBlacklightPortMode.BlacklightPortMode == BlacklightPortMode.Talberen)
                {
                    if (this.blacklightDevices[blacklightPortDriver.IndexInRange] == null)
                    {
                        // The builder gets settings for the port's index. A driver is built only
                        // for Talberen ports whose slot is empty.
                        DanteDeviceDriver blacklightDevice = deviceBuilder.BuildDeviceDriverFromSettings(CreateDeviceSettings(blacklightIIDeviceClassification, blacklightPortDriver.IndexInRange));

                        if (blacklightDevice == null)
                        {
                            // A null driver aborts the pass with an exception, so ports later in
                            // the loop are not checked on that call.
                            throw new ApplicationException("Failed to create Blacklight II driver on TALBEREN");
                        }

                        this.blacklightDevices[blacklightPortDriver.IndexInRange] = blacklightDevice;

                        // New drivers join the DDR group. When the port leaves Talberen mode they
                        // are moved back to the default group before the purge.
                        domainsManager.AssignToGroup(blacklightDevice.NetHost.Address, new GroupingID("DDR")); //DDR
                    }
                }
                else
                {
                    if (this.blacklightDevices[blacklightPortDriver.IndexInRange] != null)
                    {
                        domainsManager.AssignToGroup(blacklightDevices[blacklightPortDriver.IndexInRange].NetHost.Address, DefaultDeviceGroupingIdsProvider.DefaultGroupingId);

                        if (deviceDestructionPurger.PurgeDevice(blacklightDevices[blacklightPortDriver.IndexInRange]))
                        {
                            this.blacklightDevices[blacklightPortDriver.IndexInRange] = null;
                        }
                    }
                }
            }
        }

        private void OnBlacklightPortModeChanged(object sender, EventArgs e)
        {
            // Ignores the event details and rechecks every port, which is correct because
            // CheckAndCreateDevices is idempotent.
            CheckAndCreateDevices();
        }

        private readonly IBuildsDeviceDriversFromSettings deviceBuilder;
        private readonly DeviceClassification blacklightIIDeviceClassification;
        private readonly BlacklightPortDriversManager blacklightPortDriversManager;
        private readonly DomainsManager domainsManager;
        private readonly Purger deviceDestructionPurger;

        /// <summary>
        /// Not readonly because OnPortDriversBuilt allocates it. A null entry marks a port that
        /// currently has no driver.
        /// </summary>
        private DanteDeviceDriver[] blacklightDevices;

    }
}
