/*
 * Prepares a ConMon client for Dante I/O devices. Two ViewAttributeMemoryResolver parts act when
 * DisposeIcon is called with a client. StatusMessagingEnvironment asks for inbound status
 * monitoring, and adds a global status subscription only when the environment configuration marks
 * this host as the heavyweight controller. DevicesKeepaliveConfig first registers for IP changes
 * on the network adapters whose connection names match configured interfaces. It then adopts the
 * client's Keepalive server, copies each device status update to every driver with that device
 * name, and reports the Dante connection as available whenever any registered adapter has IP
 * enabled. DeviceSubscriber subscribes and unsubscribes device names on one channel type until it
 * is disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Allows inbound status monitoring of Dante IO devices on a ConMon client and, when running as
    /// the heavyweight controller, configures a global subscription to the Dante ConMon status channel.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ViewAttributeMemoryResolver))]
    [Export]
    internal sealed class StatusMessagingEnvironment : ViewAttributeMemoryResolver
    {
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("TempestDante.IODevice.Comms." + typeof (StatusMessagingEnvironment).Name,
                SourceLevels.Information);

        /// <summary>
        /// Fixed at construction; later configuration changes are not seen.
        /// </summary>
        private readonly bool heavyweightController;
        /// <summary>
        /// Constructs an instance.
        /// </summary>
        [ImportingConstructor]
        private StatusMessagingEnvironment([Import(AllowDefault = true)] ISpecifiesEnvironmentConfiguration environmentConfiguration)
        {
            // An absent configuration (imported as null through AllowDefault) counts as not
            // heavyweight.
            heavyweightController = environmentConfiguration != null && environmentConfiguration.HeavyweightController;
        }

        /// <summary>
        /// Failure can show up in two places: a false return means the request was never submitted,
        /// while the callback reports the outcome of a request that was submitted.
        /// </summary>
        private static void RequestStatusMonitoring(Client client)
        {
            if (!client.MessagingConfiguration
                .RequestReceiveMonitoringMessages(
                    new MonitoringMessageRequest(ChannelType.Status, ChannelDirection.Inbound, true)
                    {
                        Callback = request => {
                            if (request.WasSuccessful) {
                                traceSource.TraceEvent(
                                    TraceEventType.Information, 0,
                                    "Successfully allowed inbound status monitoring of Dante IO devices.");
                            } else {
                                traceSource.TraceEvent(TraceEventType.Error, 0,
                                    "Failed to allow inbound status monitoring of Dante IO devices: {0}.", 
                                                            request.ErrorString);
                            }
                        }
                    }))
            {
                traceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "Failed to submit request to allow inbound status monitoring of Dante IO devices.");
            }
        }

        /// <summary>
        /// Uses the same two-stage reporting as RequestStatusMonitoring, but for a global
        /// subscription to the status channel.
        /// </summary>
        private static void ConfigureGlobalStatusSubscription(Client client)
        {
            if (! client.GlobalSubscriber
                .GlobalSubscribe(new GlobalSubscriptionRequest(ChannelType.Status)
                {
                    Callback = request => {
                        if (request.WasSuccessful) {
                            traceSource.TraceEvent(
                                TraceEventType.Information, 0,
                                "Successfully configured a global subscription to the Dante ConMon status channel.");
                        } else {
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                "Failed to configure a global subscription to the Dante ConMon status channel: {0}.",
                                                        request.ErrorString);
                        }
                    }
                }))
            {
                traceSource.TraceEvent(
                    TraceEventType.Error, 0,
                    "Failed to submit request to configure a global subscription to the Dante ConMon status channel.");
            }
        }

        /// <summary>
        /// Status monitoring is requested for every client; the global subscription only when
        /// HeavyweightController is true.
        /// </summary>
        void ViewAttributeMemoryResolver.DisposeIcon(Client client)
        {
            RequestStatusMonitoring(client);

            if (HeavyweightController) {
                ConfigureGlobalStatusSubscription(client);
            }
        }
        /// <summary>
        /// Whether to configure a global subscription to the Dante ConMon status channel.
        /// </summary>
        public bool HeavyweightController { get { return heavyweightController; } }
    }

    /// <summary>
    /// Configures the Keepalive server to monitor Dante devices and keeps the network status of
    /// their drivers and the availability of the Dante network connection up to date.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (ViewAttributeMemoryResolver))]
    [Export]
    internal sealed class DevicesKeepaliveConfig : ViewAttributeMemoryResolver
    {
        private static readonly TraceSource traceSource =
            new SeverityTraceSource("TempestDante.DevicesKeepaliveConfig", SourceLevels.Information);

        /// <summary>
        /// Adapters whose IpSettingsChanged event is already handled; it is guarded by its own
        /// lock, so an adapter is never subscribed twice and the availability check can enumerate
        /// it without interference.
        /// </summary>
        private readonly HashSet<NetAdapterId> registeredAdapters = new HashSet<NetAdapterId>();
        private readonly DeviceDriverLookup deviceDriverLookup;
        private readonly PRIRORA.TempestDante.NetworkConfig.IProvidesConfiguredInterfaces configuredInterfacesProvider;
        /// <summary>
        /// Change this only through Server, so the status handler moves with the instance.
        /// </summary>
        private KeepaliveServer keepaliveServer;

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        [ImportingConstructor]
        private DevicesKeepaliveConfig(DeviceDriverLookup driverLookup,
                                              PRIRORA.TempestDante.NetworkConfig.IProvidesConfiguredInterfaces interfacesProvider)
        {
            deviceDriverLookup = driverLookup;
            configuredInterfacesProvider = interfacesProvider;
        }

        /// <summary>
        /// The Keepalive server instance.
        /// </summary>
        private KeepaliveServer Server {
            get { return keepaliveServer; }
            // Assigning the same instance returns early, so the handler is not added twice. The
            // old server's handler is removed before the swap, and availability is recomputed for
            // the new server; with null nothing is reported.
            set {
                if (ReferenceEquals(keepaliveServer, value)) {
                    return;
                }

                if (keepaliveServer != null) {
                    keepaliveServer.DeviceStatusUpdated -= OnDeviceStatusUpdated;
                }

                keepaliveServer = value;

                if (keepaliveServer != null) {
                    keepaliveServer.DeviceStatusUpdated += OnDeviceStatusUpdated;
                }

                UpdateNetworkConnectionAvailability();
            }
        }

        private HashSet<string> KnownDeviceNames {
            // Builds a fresh snapshot from all current drivers on every read.
            get { return new HashSet<string>(deviceDriverLookup.AllDevices.Select(driver => driver.Name).Distinct()); }
        }

        /// <summary>
        /// Put the Keepalive server into the mode of monitoring the specified device.
        /// </summary>
        /// <param name="driver">Driver of the device to monitor.</param>
        public void StartMonitoring(DanteDeviceDriver driver)
        {
            if (driver == null) {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Device Driver is null.");
                return;
            }

            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                "Configuring Keepalive for device ({0})", driver.Name);

            var deviceName = driver.Name;

            if (Server == null) {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Keepalive Server is null.");
                return;
            }

            // The device is already monitored, perhaps for another driver with the same name, so
            // this driver copies the server's last known status; a null status becomes Unknown.
            if (Server.IsMonitoringDevice(deviceName)) {
                // We're already monitoring this device, so we instead just need to fetch the device's last
                // known status and set it appropriately.
                traceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "Keepalive is already configured, so finding out the current state of the device.");

                driver.DeviceNetworkStatus = Server.GetDeviceNetworkStatus(deviceName)
                    ?? DeviceNetworkStatus.Unknown;

                return;
            }

            // On success the driver's status is left unchanged here.
            if (Server.StartMonitoringDevice(deviceName)) {
                return;
            }

            traceSource.TraceEvent(TraceEventType.Error, 0,
                "Failed to configure keep-alive for Dante device \"{0}\".", deviceName);
            // On failure the driver is marked Unknown rather than keeping a status that monitoring
            // cannot confirm.
            driver.DeviceNetworkStatus = DeviceNetworkStatus.Unknown;
        }

        /// <summary>
        /// Stop Keepalive monitoring the specified device.
        /// </summary>
        /// <param name="driver">Driver of the device to stop monitoring.</param>
        public void StopMonitoring(DanteDeviceDriver driver)
        {
            PriroraAssert.Assert(driver != null);
            var deviceName = driver.Name;

            // There may be multiple drivers for the same device, in which case the device is only
            // no longer monitored once all of the drivers are released.
            if (deviceDriverLookup.GetDeviceDrivers(deviceName, false).Except(new[] {driver}).Any()) {
                return;
            }

            StopMonitoringDevice(deviceName);
        }

        /// <summary>
        /// Stop Keepalive monitoring the device with specified  name.
        /// </summary>
        /// <param name="deviceName">Device name.</param>
        private void StopMonitoringDevice(string deviceName)
        {
            PriroraAssert.Assert(deviceName != null);

            if (Server == null) {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Keepalive Server is null.");
                return;
            }

            // A failure to stop is only logged as a warning; no state here depends on it.
            if (Server.StopMonitoringDevice(deviceName)) {
                return;
            }

            traceSource.TraceEvent(TraceEventType.Warning, 0,
                "Failed to deconfigure keep-alive for Dante device \"{0}\".", deviceName);
        }

        /// <summary>
        /// Stop Keepalive monitoring the devices that no longer have a driver.
        /// </summary>
        public void RemoveStaleDevices()
        {
            // For example, if the server monitors "X" and "Y" but only "X" still has a driver,
            // monitoring of "Y" is stopped. With no server nothing happens.
            var knownDeviceNames = KnownDeviceNames;

            if (Server == null) {
                return;
            }

            foreach (var deviceName in Server.DeviceNames.Where(name => !knownDeviceNames.Contains(name)))
            {
                StopMonitoringDevice(deviceName);
            }
        }

        private void OnDeviceStatusUpdated(object sender, DeviceStatusEventArgs args)
        {

            PriroraAssert.Assert(args.DeviceName != null);

            // Every driver with the reported name gets the same status, because several drivers
            // can share one device.
            DanteDeviceDriver[] drivers = deviceDriverLookup.GetDeviceDrivers(args.DeviceName, false);

            if (drivers.Length == 0) {
                return;
            }

            foreach (var driver in drivers) {
                driver.DeviceNetworkStatus = args.Status;
            }
        }

        /// <summary>
        /// Adapters are registered before the server is assigned, because the Server setter
        /// recomputes availability from registeredAdapters. A null client clears the server and
        /// detaches the status handler.
        /// </summary>
        void ViewAttributeMemoryResolver.DisposeIcon(Client client)
        {
            RegisterForAdapterEvents();
            Server = client?.KeepaliveServer;
        }

        private void RegisterForAdapterEvents()
        {
            // With no configured interfaces, no adapters are registered and availability stays
            // false.
            if (configuredInterfacesProvider.ConfiguredInterfaces == null) {
                return;
            }

            lock (registeredAdapters) {

                foreach (var configuredInterface in configuredInterfacesProvider.ConfiguredInterfaces)
                {
                    var connectionName = configuredInterface.Value.Name;
                    // Tries every NetAdapterId value against each configured interface.
                    // Already-registered adapters are skipped, so repeated DisposeIcon calls never
                    // attach the handler twice.
                    foreach (NetAdapterId adapterId in Enum.GetValues(typeof(NetAdapterId))) {

                        if (registeredAdapters.Contains(adapterId))
                        {
                            continue;
                        }

                        AdapterConfig adapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterId);
                        // Needs an adapter configuration whose connection name matches exactly
                        // (string.Equals is ordinal and case-sensitive).
                        if (! (adapterConfig != null && adapterConfig.ConnectionName.Equals(connectionName)))
                            continue;
                        registeredAdapters.Add(adapterId);
                        adapterConfig.IpSettingsChanged += OnIpSettingsChanged;
                        traceSource.TraceEvent(TraceEventType.Information, 0,
                            string.Format("Registered for events on {0} (\"{1}\").", adapterId, connectionName));
                    }
                }
            }
        }

        /// <summary>
        /// Availability is true as soon as one registered adapter reports IpEnabled true. A missing
        /// adapter configuration or a null IpEnabled counts as not enabled, and with no registered
        /// adapters the result is false.
        /// </summary>
        private void UpdateNetworkConnectionAvailability()
        {
            bool enable = false;

            lock (registeredAdapters)
            {
                foreach (var adapterId in registeredAdapters)
                {
                    bool? ipEnabled = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterId)
                        ?.CurrentIpSettings.IpEnabled;

                    if (ipEnabled == true)
                    {
                        enable = true;
                        break;
                    }
                }
            }

            // The server is informed outside the lock; with no server the result is dropped.
            Server?.InformDanteNetworkConnectionAvailable(enable);
        }

        /// <summary>
        /// Any IP settings change on a registered adapter recomputes availability from all of them,
        /// not just the sender.
        /// </summary>
        private void OnIpSettingsChanged(object sender, IpSettingsChangeEventArgs args)
        {
            UpdateNetworkConnectionAvailability();
        }
    }

    internal class DeviceSubscriber : DisposableObject
    {
        private static readonly TraceSource traceSource =
            new SeverityTraceSource("TempestDante.IODevice." + typeof (DeviceSubscriber).Name);

        private readonly ChannelType channelType;
        private ChannelsSubscriber channelsSubscriber;

        /// <summary>
        /// Volatile so a disposal on one thread is seen by ThrowIfDisposed on another.
        /// </summary>
        private volatile bool disposed;

        public DeviceSubscriber(ChannelsSubscriber subscriber,
                                               ChannelType type)
        {

            channelsSubscriber = subscriber;
            channelType = type;
        }

        /// <summary>
        /// Each call builds a new request from this instance's channel type and the device name.
        /// </summary>
        private SubscriptionRequest CreateRequest(string deviceName)
        {
            return new SubscriptionRequest(channelType, deviceName);
        }

        public void Subscribe(string deviceName)
        {
            // After disposal this throws ObjectDisposedException instead of using the released
            // subscriber.
            ThrowIfDisposed();
            traceSource.TraceEvent(TraceEventType.Information, 0,
                "Configuring {0} subscription for {1}.", channelType, deviceName);
            channelsSubscriber.Subscribe(CreateRequest(deviceName));
        }

        public void Unsubscribe(string deviceName)
        {
            ThrowIfDisposed();
            traceSource.TraceEvent(TraceEventType.Information, 0,
                "Deconfiguring {0} subscription for {1}.", channelType, deviceName);
            channelsSubscriber.Unsubscribe(CreateRequest(deviceName));
        }

        /// <summary>
        /// Managed cleanup runs once and only on the managed path, dropping the subscriber
        /// reference; the finally block makes sure the base Dispose always runs, even after an
        /// early return.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try {
                if (! canDisposeManagedResources || disposed) {
                    return;
                }

                channelsSubscriber = null;
                disposed = true;
            } finally {
                base.Dispose(canDisposeManagedResources);
            }
        }

        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (disposed) {
                throw new ObjectDisposedException(typeof (DeviceSubscriber).ToString());
            }
        }
    }
}
