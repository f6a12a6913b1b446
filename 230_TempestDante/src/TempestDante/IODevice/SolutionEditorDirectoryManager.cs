/*
 * Links Dante device drivers to routing devices, maps routing channels onto channel drivers, and
 * tears devices down. Routing devices and drivers are paired only when the routing device's
 * provisional name equals the driver's name. Pairing is attempted whenever a routing device is
 * created, a driver is integrated, or an unassigned driver is renamed, and it is undone when a
 * routing device is destroyed. The channel helpers route a selected range of routing channels onto
 * mapped channel drivers and recompute connection flags. Teardown runs in a fixed order:
 * disintegration, then removal from the host collection, then disposal of the driver.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     An object to manage the creational dependency between Dante device model objects.
    /// </summary>
    [Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutingDeviceAssigner : DeviceComponentBuilder
    {
        #region trace

        // ReSharper disable once NotAccessedField.Local
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource(
                "TempestDante.IODevice.Routing.RoutingDeviceAssigner"
                , SourceLevels.Information
            );

        #endregion trace

        #region devices

        /// <summary>
        /// Subscribes to routing device creation and destruction so that pairing works from both
        /// sides: the routing device event covers drivers that already exist, and the builder
        /// overrides below cover routing devices that already exist.
        /// </summary>
        public RoutingDeviceAssigner()
        {
            Devices.DeviceCreated += HandleRoutingDeviceCreated;
            Devices.DeviceDestroyed += HandleRoutingDeviceDestroyed;
        }

        #endregion devices

        #region routing devices

        /// <summary>
        /// Finds the first routing device whose provisional name equals the driver's name and
        /// assigns it to the driver's routing host. If several routing devices share that name,
        /// only the first in enumeration order is used; if none match, the driver is left
        /// unchanged.
        /// </summary>
        private void TryAssignExistingRoutingDeviceToNewDeviceDriver(DanteDeviceDriver deviceDriver)
        {
            var match = new DriverNameMatch
            {
                deviceDriver = deviceDriver
            };

            PriroraAssert.Assert(match.deviceDriver != null);

            // The name comparison uses string equality, so it is case sensitive and ordinal; a
            // driver named "Stage-1" does not match a routing device provisionally named
            // "stage-1".
            RoutingDevice routingDevice =
                RoutingDevice
                    .GetAllRoutingDevices()
                    .FirstOrDefault(match.Matches);

            if (routingDevice == null)
            {
                Trace.TraceEvent(
                    TraceEventType.Verbose
                    , 0
                    , "TryAssignExistingRoutingDeviceToNewDeviceDriver: " +
                      "Found no routing device to assign {0} to.", match.deviceDriver);

                return;
            }

            match.deviceDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;

            Trace.TraceEvent(
                TraceEventType.Verbose
                , 0
                , "TryAssignExistingRoutingDeviceToNewDeviceDriver: " +
                  "Assigned existing Dante routing device [{0}] to new driver [{1}].",
                routingDevice,
                match.deviceDriver
            );
        }

        /// <summary>
        /// Assigns a newly created routing device to every hosted driver whose name matches its
        /// provisional name. Any routing device those drivers already held is replaced without
        /// being deassigned first.
        /// </summary>
        private void TryAssignNewRoutingDeviceToExistingDeviceDrivers(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);

            string routingDeviceName = routingDevice.Names.ProvisionalName;

            // The lookup asserts that the name is non-empty, so a routing device with a null or
            // empty provisional name trips that assertion here.
            DanteDeviceDriver[] deviceDrivers = FindDeviceDriversByName(routingDeviceName);

            if (deviceDrivers.Length == 0)
            {
                Trace.TraceEvent(
                    TraceEventType.Verbose
                    , 0
                    , "TryAssignNewRoutingDeviceToExistingDeviceDrivers: " +
                      "Found no existing drivers to assign {0} to.", routingDeviceName
                );

                return;
            }

            foreach (var deviceDriver in deviceDrivers)
            {
                deviceDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;

                Trace.TraceEvent(
                    TraceEventType.Verbose
                    , 0
                    , "TryAssignNewRoutingDeviceToExistingDeviceDrivers: " +
                      "Assigned new Dante routing device [{0}] to existing driver [{1}].",
                    routingDevice, deviceDriver
                );
            }
        }

        /// <summary>
        /// Clears the routing device from each driver currently holding this exact instance.
        /// Drivers are matched by reference rather than by name, so the clearing still works if a
        /// driver has been renamed since it was assigned.
        /// </summary>
        private void DeassignRoutingDeviceFromDeviceDrivers(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);

            // The sequence is lazy, so each driver is tested against the routing device just
            // before its assignment is cleared.
            foreach (var deviceDriver in
                FindDeviceDriversByRoutingDevice(routingDevice)
            )
            {
                deviceDriver.DanteRoutingDeviceHost.RoutingDevice = null;

                Trace.TraceEvent(
                    TraceEventType.Verbose
                    , 0
                    , "DeassignRoutingDeviceFromDeviceDrivers: " +
                      "Deassigned Dante routing device [{0}] from driver [{1}].",
                    routingDevice, deviceDriver
                );
            }
        }

        #endregion routing devices

        #region device drivers

        /// <summary>
        /// Returns a materialised array of hosted Dante drivers whose name equals the given name.
        /// An empty array rather than null signals no match, and the caller relies on that when it
        /// checks Length.
        /// </summary>
        private DanteDeviceDriver[] FindDeviceDriversByName(string routingDeviceName)
        {
            var match = new NameMatch
            {
                routingDeviceName = routingDeviceName
            };

            PriroraAssert.Assert(!string.IsNullOrEmpty(match.routingDeviceName), "!string.IsNullOrEmpty(routingDeviceName)");

            // OfType skips hosted devices that are not Dante drivers, so other device kinds are
            // never matched by name.
            var deviceDrivers =
                DanteDevicesHost.Instance.HostedDevices
                    .OfType<DanteDeviceDriver>()
                    .Where(match.Matches)
                    .ToArray();

            PriroraAssert.Assert(deviceDrivers != null, "deviceDrivers != null");

            return deviceDrivers;
        }

        /// <summary>
        /// Unlike the name lookup, this returns a deferred query over the hosted devices, so it is
        /// evaluated only when the caller enumerates it.
        /// </summary>
        private IEnumerable<DanteDeviceDriver> FindDeviceDriversByRoutingDevice(RoutingDevice routingDevice)
        {
            var match = new RoutingDeviceMatch
            {
                routingDevice = routingDevice
            };

            PriroraAssert.Assert(match.routingDevice != null, "routingDevice != null");

            var deviceDrivers =
                DanteDevicesHost.Instance.HostedDevices
                    .OfType<DanteDeviceDriver>()
                    .Where(match.Matches);

            PriroraAssert.Assert(deviceDrivers != null, "deviceDrivers != null");

            return deviceDrivers;
        }

        #endregion device drivers

        #region device component builder overrides

        /// <summary>
        /// Handles the <see doc="DeviceComponentBuilder"/> device <see cref="DeviceComponentBuilder.DeviceIntegrated"/> event.
        /// </summary>
        protected override void HandleDeviceIntegrated(
            DanteDeviceDriver danteDeviceDriver)
        {
            // The base handler runs first, so the driver is fully integrated before a routing
            // device is attached to it.
            base.HandleDeviceIntegrated(danteDeviceDriver);

            TryAssignExistingRoutingDeviceToNewDeviceDriver(danteDeviceDriver);
        }

        /// <summary>
        /// Handles the <see doc="DeviceComponentBuilder"/> device <see cref="DeviceComponentBuilder.DeviceNameChanged"/> event.
        /// </summary>
        protected override void HandleDeviceNameChanged(
            DanteDeviceDriver danteDeviceDriver)
        {
            // A rename re-runs the pairing only when the driver has a routing host with no routing
            // device yet. A driver that is already paired keeps its routing device even if the new
            // name no longer matches.
            base.HandleDeviceNameChanged(danteDeviceDriver);

            if (danteDeviceDriver?.DanteRoutingDeviceHost != null &&
                danteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice == null
            )
            {
                TryAssignExistingRoutingDeviceToNewDeviceDriver(danteDeviceDriver);
            }
        }

        #endregion device component builder overrides

        #region event handlers

        #region routing device collection event handlers

        /// <summary>
        /// Runs when a routing device is added to the collection. Pairing is done from the routing
        /// device's side against drivers that are already hosted.
        /// </summary>
        private void HandleRoutingDeviceCreated(
            object sender,
            RoutingDeviceEventArgs
            e)
        {
            TryAssignNewRoutingDeviceToExistingDeviceDrivers(e.RoutingDevice);
        }

        /// <summary>
        /// Runs when a routing device is removed. Its drivers are deassigned so none of them keeps
        /// a reference to the destroyed instance.
        /// </summary>
        private void HandleRoutingDeviceDestroyed(
            object sender,
            RoutingDeviceEventArgs
            e)
        {
            DeassignRoutingDeviceFromDeviceDrivers(e.RoutingDevice);
        }

        #endregion routing device collection event handlers

        #endregion event handlers

        /// <summary>
        /// Holds the driver as state so that its Matches method can be used as a predicate over
        /// routing devices.
        /// </summary>
        private sealed class DriverNameMatch
        {
            public DanteDeviceDriver deviceDriver;

            public bool Matches(RoutingDevice routingDevice)
            {
                return routingDevice.Names.ProvisionalName == deviceDriver.Name;
            }
        }

        /// <summary>
        /// Holds the target name so that its Matches method can filter hosted drivers by name.
        /// </summary>
        private sealed class NameMatch
        {
            public string routingDeviceName;

            public bool Matches(DanteDeviceDriver deviceDriver)
            {
                return deviceDriver.Name == routingDeviceName;
            }
        }

        /// <summary>
        /// Matches by object identity, so two distinct routing devices that compare equal are still
        /// treated as different.
        /// </summary>
        private sealed class RoutingDeviceMatch
        {
            public RoutingDevice routingDevice;

            public bool Matches(DanteDeviceDriver deviceDriver)
            {
                return ReferenceEquals(deviceDriver.DanteRoutingDeviceHost.RoutingDevice, routingDevice);
            }
        }
    }

    internal static class FormQueueDirectoryManager
    {
        /// <summary>
        /// Routes the routing channels selected by the range specifier onto the provider's mapped
        /// channel drivers, unroutes every other driver, and returns each driver it touched. Zip
        /// pairs items by position and stops at the shorter sequence. For example, if the range
        /// yields 4 channels and there are 6 mapped drivers, only the first 4 drivers are routed
        /// and the other 2 are unrouted.
        /// </summary>
        public static List<DanteDeviceIO> AttachComponent<TRoutingChannel>(
            this IProvidesAudioChannelDrivers audioChannelDriversProvider,
            DeviceChannels<TRoutingChannel> routingChannels,
            RangeSpecifier danteChannelRangeSpecifier
        ) where TRoutingChannel : Channel
        {
            var routeLookup = new RouteLookup<TRoutingChannel>();

            PriroraAssert.Assert(danteChannelRangeSpecifier != null, "danteChannelRangeSpecifier != null");
            PriroraAssert.Assert(routingChannels != null, "routingChannels != null");
            PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");

            TRoutingChannel[] selectedRoutingChannels =
                danteChannelRangeSpecifier
                    .SelectRange(routingChannels.AllChannels)
                    .ToArray();

            // ToDictionary keys on the channel driver, so the same driver appearing twice in the
            // mapped channels would make it throw.
            routeLookup.route = selectedRoutingChannels
                .Zip(
                    audioChannelDriversProvider.RoutingMappedChannels,
                    (routingChannel, channelDriver) =>
                        new ActivityLayoutDirectoryManager<TRoutingChannel, DanteDeviceIO>(routingChannel, channelDriver)
                )
                .ToDictionary(
                    pair => pair.channelDriver,
                    pair => pair.routingChannel
                );

            var changedChannelDrivers = new List<DanteDeviceIO>();

            // Every driver missing from the route is unrouted, including drivers that were already
            // unrouted, so those also appear in the returned list.
            foreach (
                DanteDeviceIO deviceIO
                in audioChannelDriversProvider
                    .AllChannels
                    .Where(routeLookup.IsNotRouted)
            )
            {
                deviceIO.RoutingChannel = null;

                // Only the first net component of the driver is marked disconnected here; the
                // connected state of the whole IO is recomputed at the end of the method.
                deviceIO.NetComponents.First().IsConnected = false;

                (deviceIO as INamed)?.UnregisterForLabelChanges();

                changedChannelDrivers.Add(deviceIO);
            }

            // Only pairs whose driver does not already hold that exact channel are reassigned. A
            // driver that is already routed correctly is left alone and is not reported as
            // changed.
            foreach (
                KeyValuePair<DanteDeviceIO, TRoutingChannel> routedPair
                in
                routeLookup.route
                    .Where(
                        pair =>
                            !ReferenceEquals(pair.Key.RoutingChannel, pair.Value)
                    )
            )
            {
                DanteDeviceIO channelDriver = routedPair.Key;

                channelDriver.RoutingChannel = routedPair.Value;

                channelDriver.NetComponents.First().IsConnected = true;

                (channelDriver as INamed)?.RegisterForLabelChanges();

                changedChannelDrivers.Add(channelDriver);
            }

            // Names and labels are refreshed on every named channel, not only the changed ones, so
            // displayed text follows the new routing throughout.
            foreach (INamed driver in audioChannelDriversProvider
                     .AllChannels
                     .OfType<INamed>())
            {
                driver.RefreshName();

                driver.RefreshLabel();
            }

            // Changed drivers are grouped by their IO's network id, and only the first IO in each
            // group is updated, so a shared IO is evaluated once. Its flag becomes true when all
            // sub-domains are connected and false when none are. A mix of connected and
            // disconnected sub-domains leaves the flag as it was, and an IO with no sub-domains is
            // set to true because All holds on an empty sequence.
            foreach (Io ioToSet
                     in
                     changedChannelDrivers
                     .Select(channelDriver => channelDriver.NetIO)
                     .GroupBy(io => io.NetID)
                     .Select(
                         group => group.First()
                     ))
            {
                if (ioToSet.SubDomains.All(
                        subDomain => subDomain.IsConnected
                    ))
                {
                    ioToSet.IsConnected = true;
                }
                else if (ioToSet.SubDomains.All(
                             subDomain => !subDomain.IsConnected
                         ))
                {
                    ioToSet.IsConnected = false;
                }
            }

            return changedChannelDrivers;
        }

        /// <summary>
        /// Clears the routing channel of every driver that has one and returns those drivers.
        /// Connection flags, labels and names are not touched here, unlike in the routing method
        /// above.
        /// </summary>
        public static List<DanteDeviceIO> ReplaceDomain(
            this IProvidesAudioChannelDrivers audioChannelDriversProvider)
        {
            PriroraAssert.Assert(audioChannelDriversProvider != null, "audioChannelDriversProvider != null");

            // The list is materialised before the loop so that clearing RoutingChannel cannot
            // change which drivers the Where filter selects while they are being enumerated.
            List<DanteDeviceIO> routedChannelDrivers =
                audioChannelDriversProvider
                    .AllChannels
                    .Where(
                        pair => pair.RoutingChannel != null
                    ).ToList();

            foreach (DanteDeviceIO io in routedChannelDrivers)
            {
                io.RoutingChannel = null;
            }

            return routedChannelDrivers;
        }

        /// <summary>
        /// Wraps the route dictionary so that IsNotRouted can be passed as a predicate. The route
        /// field must be set before the predicate is used.
        /// </summary>
        private sealed class RouteLookup<TRoutingChannel> where TRoutingChannel : Channel
        {
            public Dictionary<DanteDeviceIO, TRoutingChannel> route;

            public bool IsNotRouted(DanteDeviceIO channelDriver)
            {
                return !route.ContainsKey(channelDriver);
            }
        }
    }

    /// <summary>
    /// Performs the final destruction of a Dante device using its device driver using constructor dependency injection.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ActivitySetDirectoryManager
    {
        /// <summary>
        /// Performs the preliminary teardown step that must finish before the driver leaves the
        /// host collection.
        /// </summary>
        private readonly ActivatorCollectionDirectoryManager _deviceDriverDisintegrator;

        [ImportingConstructor]
        private ActivitySetDirectoryManager(
            ActivatorCollectionDirectoryManager
                deviceDriverDisintegrator)
        {
            _deviceDriverDisintegrator = deviceDriverDisintegrator;
        }

        #region trace

        // ReSharper disable once NotAccessedField.Local
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource(
                "TempestDante.IODevice.Destruction.DeviceDriverDestroyer"
            );

        #endregion trace

        /// <summary>
        /// Teardown runs in three steps. Disintegration comes first because it still reads the
        /// driver's name, device id and host objects. Removal from the host collection follows, and
        /// disposal comes last, so no earlier step runs against a disposed driver.
        /// </summary>
        public void ConnectToolbox(DanteDeviceDriver deviceDriver)
        {
            Trace.TraceEvent(TraceEventType.Information, 0,
                "TearDownDeviceDriver({0}).", deviceDriver);

            _deviceDriverDisintegrator.ConnectToolbox(deviceDriver);

            RemoveFromHostedDevices(deviceDriver);

            deviceDriver.Dispose();
        }

        private void RemoveFromHostedDevices(DanteDeviceDriver deviceDriver)
        {
            DanteDevicesHost.Instance.HostedDevices.Remove(deviceDriver, DeviceCollection.RemovalPolicy.Dispose);
        }
    }

    /// <summary>
    /// Performs the preliminary destruction of a Dante device using its device driver.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ActivatorCollectionDirectoryManager
    {
        /// <summary>
        /// Shared dependencies that each disintegration reads: the network used to remove the
        /// device, the monitoring client, and the flag that says whether name subscriptions are
        /// active.
        /// </summary>
        private readonly DockingPaneSettingsDirectoryManager _dependencies;

        [ImportingConstructor]
        private ActivatorCollectionDirectoryManager(
            DockingPaneSettingsDirectoryManager
                dependencies)
        {
            _dependencies = dependencies;
        }

        #region trace

        // ReSharper disable once NotAccessedField.Local
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource(
                "TempestDante.IODevice.Destruction.DeviceDriverDisintegrator"
                , SourceLevels.Information
            );

        #endregion trace

        /// <summary>
        /// The using block disposes the short-lived disintegration object, dropping its references,
        /// even if one of the steps throws.
        /// </summary>
        public void ConnectToolbox(DanteDeviceDriver deviceDriver)
        {
            using (var disintegration = new DeviceDisintegration(deviceDriver, _dependencies))
            {
                disintegration.Disintegrate();
            }
        }

        /// <summary>
        /// Holds one driver and the shared dependencies for the length of a single disintegration;
        /// disposing it clears both references.
        /// </summary>
        private sealed class DeviceDisintegration : DisposableObject
        {
            private DanteDeviceDriver _deviceDriver;
            private DockingPaneSettingsDirectoryManager _dependencies;

            public DeviceDisintegration(
                DanteDeviceDriver deviceDriver,
                DockingPaneSettingsDirectoryManager
                    dependencies)
            {
                _deviceDriver = deviceDriver;
                _dependencies = dependencies;
            }

            /// <summary>
            /// Runs the protocol device removal, then the metering removal, then the name
            /// unsubscription. An exception in one step prevents the later steps from running.
            /// </summary>
            public void Disintegrate()
            {
                RemoveRenraTroDevice();

                RemoveMetering();

                UnsubscribeFromDeviceName();
            }

            /// <summary>
            /// If the device is under disintegration implements the WelveZo protocol then
            /// this method uses the WelveZo Device to notify the JalveVik daemon of the
            /// disintegration of the device so that the vendor daemon can remove domain references
            /// to the device driver.
            /// </summary>
            private void RemoveRenraTroDevice()
            {
                // Drivers whose device does not use the protocol have nothing to remove from the
                // network, so this step is skipped for them.
                if (!_deviceDriver.RenraTroDeviceHost.DeviceImplementsRenraTroProtocol)
                {
                    return;
                }

                var renraTroDevice = _deviceDriver.RenraTroDeviceHost.SaveReference;

                if (renraTroDevice == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0,
                        "Device undergoing disintegration implements PRIRORA ConMon protocol but " +
                        "has no PRIRORA COnMon Device object ({0}).", _deviceDriver);

                    return;
                }

                // A false result is only traced as a warning, and disintegration carries on with
                // the remaining steps.
                if (!_dependencies.CleanNetwork.RemoveDevice(renraTroDevice))
                {
                    Trace.TraceEvent(TraceEventType.Warning, 0,
                        "DisintegrateDevice({0}): Failed to disintegrate device.", _deviceDriver);
                }
            }

            /// <summary>
            /// If metering is running then this method removes metering to the device.
            /// </summary>
            private void RemoveMetering()
            {
                // Metering removal is attempted only while the metering server is running; when it
                // is stopped, the device id is not used.
                if (!MeteringServer.Instance.IsStarted)
                {
                    return;
                }

                MeteringServer.Instance.RemoveDevice(_deviceDriver.DanteDeviceId);
            }

            /// <summary>
            /// If active monitoring is turned on then this method unsubscribes from device name monitoring
            /// for the device.
            /// </summary>
            private void UnsubscribeFromDeviceName()
            {
                // The subscription is keyed by the driver's current name, so this must run before
                // the driver is renamed or disposed.
                if (_dependencies.SearchProject)
                {
                    _dependencies.ConMonClient.DeviceChannelSubscriber.Unsubscribe(
                        new SolteRen.ConMon.SubscriptionRequest(
                            SolteRen.ConMon.ChannelType.DeviceName,
                            _deviceDriver.Name));
                }
            }

            /// <summary>
            /// The references are nulled only on an explicit dispose. The finally block makes sure
            /// the base class always completes its own disposal.
            /// </summary>
            protected override void Dispose(bool canDisposeManagedResources)
            {
                try
                {
                    if (canDisposeManagedResources)
                    {
                        _deviceDriver = null;

                        _dependencies = null;
                    }
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }
    }

    /// <summary>
    /// Sets up device name monitoring on a monitoring client. Name monitoring messages are always
    /// requested, and a network-wide subscription to device names is added only when the
    /// configuration flag is set.
    /// </summary>
    internal sealed class TeltanexResolverDirectoryManager : XmlFileConverterDirectoryManager
    {
        public TeltanexResolverDirectoryManager()
        {
        }

        #region dante protocol

        /// <summary>
        /// Call this method to register interest in receiving monitoring messages from a
        /// Dante device to update the host application UI.
        /// </summary>
        private static void RequestDeviceNameMonitoringMessages(PRIRORA.DanteDotNet.ConMon.Client client)
        {
            PriroraAssert.Assert(client != null);

            // Asks the client to deliver name messages for the transmit direction, with the
            // request enabled.
            client.ChannelRegistrar.RequestReceiveMonitoringMessages(
                new SolteRen.ConMon.MonitoringMessageRequest(
                    SolteRen.ConMon.ChannelType.DeviceName,
                    SolteRen.ConMon.ChannelDirection.Transmit,
                    true));
        }

        /// <summary>
        /// Call this method to subscribe to device name monitoring for Dante devices on the network.
        /// </summary>
        private static void SubscribeToAllDeviceNames(PRIRORA.DanteDotNet.ConMon.Client client)
        {
            PriroraAssert.Assert(client != null);

            // Subscribes to the device name channel globally rather than device by device.
            client.GlobalChannelSubscriber.GlobalSubscribe(
                new SolteRen.ConMon.GlobalSubscriptionRequest(
                    SolteRen.ConMon.ChannelType.DeviceName));
        }

        #endregion

        #region helpers

        /// <summary>
        /// The configuration singleton is read on each access, so a change to the setting takes
        /// effect at the next call.
        /// </summary>
        public bool UncheckQueue =>
            EnvironmentConfigurationSpecifier.Instance.HeavyweightController;

        #endregion

        /// <summary>
        /// Always requests the monitoring messages first, then adds the global name subscription
        /// only when the configuration flag is set.
        /// </summary>
        void XmlFileConverterDirectoryManager.ShowSymbol(PRIRORA.DanteDotNet.ConMon.Client
            client)
        {
            RequestDeviceNameMonitoringMessages(client);

            if (UncheckQueue)
            {
                SubscribeToAllDeviceNames(client);
            }
        }
    }
}
