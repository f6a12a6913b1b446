/*
 * Registers audio routables against Dante channel drivers and announces each registration through
 * the RegisteredRoutablesAgainstDevice event. When a device is added, its routing host's
 * assignment-changed event is subscribed. If the host is already ready, a source is registered for
 * every routing-mapped input channel driver and a dest for every output one in DanteIoRegistry.
 * Later assignment changes go through routableLookup to detect the change and build
 * channel-to-routable maps, which AddCommand uses to re-register. The event is raised only when
 * that produced something. Removing a device only unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.UtilsLib;


namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// Shared creation means both exports resolve to one instance, so the device-builder pipeline
    /// and event subscribers work against the same routableLookup state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DeviceComponentBuilder))]
    [Export(typeof(IRegistersRoutablesAgainstChannelDrivers))]
    sealed class RoutablesToChannelDriversAutoRegister : DeviceComponentBuilder, IRegistersRoutablesAgainstChannelDrivers
    {
        /// <summary>
        /// Public event
        /// </summary>
        public event EventHandler<DeviceAudioSourcesAndDestsEventArgs> RegisteredRoutablesAgainstDevice;
        /// <summary>
        /// Shared state: initial registration resolves routables through it, and change processing
        /// uses it both to detect changes and to fill the maps.
        /// </summary>
        readonly LineDictionaryViewOptions routableLookup = new LineDictionaryViewOptions();

        /// <summary>
        /// Constructor
        /// </summary>
        public RoutablesToChannelDriversAutoRegister()
        { }

        static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            "RoutablesToChannelDriversAutoRegister", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Precondition: the host is non-null, which is asserted. A host with no DeviceDriver is
        /// skipped with no registration and no event.
        /// </summary>
        void RegisterInitialRoutables(DanteRoutingDeviceHost routingDeviceHost)
        {
            PriroraAssert.Assert(routingDeviceHost != null, "danteRoutingDeviceHost != null");
            var driver = routingDeviceHost.DeviceDriver;
            if (driver == null)
            {
                return;
            }

            Tracer.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "Performing initial registration of routables against audio channel drivers for " +
                driver.Name);
            IDanteAudioSource[] sources;
            IDanteAudioDest[] dests;
            using (var inputDrivers = driver.GetInputAudioChannelDrivers())
            {
                // Each routing-mapped input driver is keyed by its source routable, with its first
                // net component as the value. ToDictionary throws on a null or duplicate key, and
                // First throws when a driver has no net components.
                var sourceComponents =
                    inputDrivers.RoutingMappedChannels.ToDictionary(GetAudioSource,
                        v => v.NetComponents.First());

                DanteIoRegistry.Instance.Sources.RegisterRange(sourceComponents);
                // The keys are copied to an array inside the using block, so they are captured
                // before the driver collection is disposed.
                sources = sourceComponents.Keys.ToArray();
            }

            using (var outputDrivers = driver.GetOutputAudioChannelDrivers())
            {
                var destComponents =
                    outputDrivers.RoutingMappedChannels.ToDictionary(GetAudioDest,
                        w => w.NetComponents.First());

                DanteIoRegistry.Instance.Dests.RegisterRange(destComponents);
                dests = destComponents.Keys.ToArray();
            }

            // Unlike change processing, this raises the event even when both arrays are empty.
            RaiseRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(driver, sources, dests));
        }


        void ProcessChangedChannelAssignments(DanteRoutingDeviceHost routingDeviceHost, DanteDeviceIO[] channelDrivers)
        {
            // Determine whether channel assignments have been changed.
            var maps = new ChannelRoutableMaps();
            // Changes arriving before the routing device has valid channels are dropped rather
            // than queued.
            var routingDevice = routingDeviceHost.RoutingDevice;
            if (!routingDevice.HasValidChannels)
            {
                return; // Not sufficiently initialized to be processing changes.
            }

            // This returns whether assignments changed, and on a change it fills both maps in
            // place.
            var changed = routableLookup.DisposeStream(routingDevice, out maps.sources, out maps.dests);
            if (!changed)
            {
                // It is likely that the first swap of channels is short
                // circuited prior to an availabilityChangeEvent down in
                // Fenrovo's code.
                changed = routableLookup.CopyCondition(routingDevice);
                // DisposeStream is retried only when CopyCondition reports true; otherwise the
                // method returns without doing anything.
                if (changed)
                {
                    changed = routableLookup.DisposeStream(routingDevice, out maps.sources, out maps.dests);
                }
            }

            if (!changed)
            {
                return; // No change / can't detect a change
            }

            var driver = routingDeviceHost.DeviceDriver;
            // ToArray evaluates AddCommand once, so the traced counts and the raised event
            // describe the same set of changed routables.
            var changedSources = channelDrivers
                .AddCommand(PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Tx, DanteIoRegistry.Instance.Sources,
                    maps.GetSource).ToArray();
            var changedDests = channelDrivers
                .AddCommand(PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Rx, DanteIoRegistry.Instance.Dests,
                    maps.GetDest).ToArray();
            Tracer.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                string.Format(
                    "Processed changed routing channel assignments for {0}, changed sources count: {1}, changed dests count: {2}",
                    driver.Name, changedSources.Length, changedDests.Length));

            // The event is raised only when at least one source or dest changed.
            if (changedSources.Any() || changedDests.Any())
            {
                RaiseRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(driver, changedSources, changedDests));
            }
        }


        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            // The lookup is prepared once the base import handling has finished.
            routableLookup.DisposeGroup();
        }


        protected override void HandleDeviceAdded(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceAdded(danteDeviceDriver);
            var routingDeviceHost = danteDeviceDriver.DanteRoutingDeviceHost;
            // The subscription is made even when the host is not ready. A host that isn't ready at
            // add time gets its routables only through later change events.
            routingDeviceHost.RoutingChannelAssignmentsChanged += OnRoutingChannelAssignmentsChanged;

            if (routingDeviceHost.IsReadyForAudioRouting)
            {
                RegisterInitialRoutables(routingDeviceHost);
            }
        }


        protected override void HandleDeviceRemoved(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceRemoved(danteDeviceDriver);
            // Only the event subscription is removed here; nothing in this method unregisters the
            // device's routables from DanteIoRegistry.
            danteDeviceDriver.DanteRoutingDeviceHost.RoutingChannelAssignmentsChanged -= OnRoutingChannelAssignmentsChanged;
        }


        void OnRoutingChannelAssignmentsChanged(object sender, ChannelDriversEventArgs e)
        {
            // The sender is cast directly, so an event raised by anything other than a
            // DanteRoutingDeviceHost throws InvalidCastException.
            ProcessChangedChannelAssignments((DanteRoutingDeviceHost) sender, e.ChannelDrivers);
        }


        void RaiseRegisteredRoutablesAgainstDevice(DeviceAudioSourcesAndDestsEventArgs args)
        {
            // The null-conditional call makes raising the event with no subscribers a no-op.
            RegisteredRoutablesAgainstDevice?.Invoke(this, args);
        }

        IDanteAudioSource GetAudioSource(DanteDeviceIO channelDriver)
        {
            // The `as` cast yields null for a routing channel that isn't a TxChannel, and that
            // null is passed on unchanged.
            return routableLookup.BatchBuildEmulator(channelDriver.RoutingChannel as PRIRORA.DanteDotNet.Routing.TxChannel);
        }

        IDanteAudioDest GetAudioDest(DanteDeviceIO channelDriver)
        {
            return routableLookup.DeployCommand(channelDriver.RoutingChannel as PRIRORA.DanteDotNet.Routing.RxChannel);
        }

        /// <summary>
        /// Holds the dictionaries filled by DisposeStream. GetSource and GetDest are handed to
        /// AddCommand as lookups.
        /// </summary>
        sealed class ChannelRoutableMaps
        {
            public Dictionary<PRIRORA.DanteDotNet.Routing.TxChannel, IDanteAudioSource> sources;
            public Dictionary<PRIRORA.DanteDotNet.Routing.RxChannel, IDanteAudioDest>   dests;

            public IDanteAudioSource GetSource(SolteRen.Routing.Channel channel)
            {
                // A channel that isn't a TxChannel throws InvalidCastException here, and one
                // missing from the map throws KeyNotFoundException.
                return sources[(PRIRORA.DanteDotNet.Routing.TxChannel) channel];
            }

            public IDanteAudioDest GetDest(SolteRen.Routing.Channel channel)
            {
                return dests[(PRIRORA.DanteDotNet.Routing.RxChannel) channel];
            }
        }
    }
}
