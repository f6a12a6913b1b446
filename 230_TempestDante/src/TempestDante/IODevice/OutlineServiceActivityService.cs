/*
 * Connects Dante device drivers to a keepalive server's device monitoring and copies each status
 * it reports onto every driver with the matching name. A client arriving through
 * UnregisterPartition first registers for IP-settings events on the network adapters whose
 * connection names match configured interfaces, then swaps in the client's keepalive server, which
 * moves the status-update handler and pushes the current network availability. Monitoring is
 * started per driver name, stopped only when no other driver shares that name, and pruned for
 * names no longer configured. Availability is true when any registered adapter has IP enabled, and
 * it is sent again on each IP-settings change.
 */
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Responds to changes in the online and offline status associated with Dante interface adapters that are configured for use
    /// in the system.
    /// </summary>
    [Export]
    [Export(typeof(BookmarkAttributeActivityService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class OutlineServiceActivityService : BookmarkAttributeActivityService
    {
        private readonly DeviceDriverLookup deviceDriverLookup;
        private readonly IProvidesConfiguredInterfaces interfacesProvider;
        /// <summary>
        /// Adapters already hooked for IpSettingsChanged, so each is subscribed at most once across
        /// repeated registrations; also the lock for both registration and the availability scan.
        /// </summary>
        private readonly HashSet<NetAdapterId> registeredAdapters = new HashSet<NetAdapterId>();
        /// <summary>
        /// Set through the Keepalive property so the status handler follows whichever server is
        /// current.
        /// </summary>
        private KeepaliveServer keepalive;

        [ImportingConstructor]
        private OutlineServiceActivityService(DeviceDriverLookup driverLookup, IProvidesConfiguredInterfaces configuredInterfacesProvider)
        {
            deviceDriverLookup = driverLookup;
            interfacesProvider = configuredInterfacesProvider;
        }

        private static readonly TraceSource trace = new SeverityTraceSource("TempestDante.DevicesKeepaliveConfig", SourceLevels.Information);

        private KeepaliveServer Keepalive
        {
            get
            {
                return keepalive;
            }

            // Assigning the same instance does nothing; otherwise the old server loses the handler
            // before the new one gets it, so status updates come from one server at a time.
            // Availability is pushed even when the new value is null, in which case the
            // null-conditional call sends nothing.
            set
            {
                if (keepalive == value)
                {
                    return;
                }

                if (keepalive != null)
                {
                    keepalive.DeviceStatusUpdated -= OnDeviceStatusUpdated;
                }

                keepalive = value;
                if (keepalive != null)
                {
                    keepalive.DeviceStatusUpdated += OnDeviceStatusUpdated;
                }

                UpdateNetworkConnectionAvailability();
            }
        }

        private HashSet<string> ConfiguredDeviceNames
        {
            get
            {
                // Rebuilt on each read, so it reflects the drivers present at that moment.
                return new HashSet<string>(deviceDriverLookup.AllDevices.Select(device => device.Name).Distinct());
            }
        }

        /// <summary>
        /// A null driver or absent server is logged as an error and ignored. If the name is already
        /// monitored, the driver takes the server's current status, or Unknown when it has none,
        /// instead of starting again; a failed start also sets Unknown. After a successful start
        /// the status is left for OnDeviceStatusUpdated to set.
        /// </summary>
        public void ResolveDatabase(DanteDeviceDriver driver)
        {
            if (driver == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Device Driver is null.");
                return;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "Configuring Keepalive for device ({0})", driver.Name);
            string deviceName = driver.Name;
            // Read once into a local so the checks and calls below use one instance even if
            // Keepalive is swapped meanwhile.
            KeepaliveServer keepaliveServer = Keepalive;
            if (keepaliveServer == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Keepalive Server is null.");
                return;
            }

            if (keepaliveServer.IsMonitoringDevice(deviceName))
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "Keepalive is already configured, so finding out the current state of the device.");
                driver.DeviceNetworkStatus = keepaliveServer.GetDeviceNetworkStatus(deviceName) ?? DeviceNetworkStatus.Unknown;
                return;
            }

            if (keepaliveServer.StartMonitoringDevice(deviceName))
            {
                return;
            }

            trace.TraceEvent(TraceEventType.Error, 0, "Failed to configure keep-alive for Dante device \"{0}\".", deviceName);
            driver.DeviceNetworkStatus = DeviceNetworkStatus.Unknown;
        }

        /// <summary>
        /// Monitoring is keyed by name, so it stays on while any other driver with that name
        /// remains; with two drivers named X, removing one leaves X monitored.
        /// </summary>
        public void UnregisterResource(DanteDeviceDriver driver)
        {
            PriroraAssert.Assert(driver != null);
            string deviceName = driver.Name;
            if (deviceDriverLookup.GetDeviceDrivers(deviceName, false).Except(new DanteDeviceDriver[] { driver }).Any<DanteDeviceDriver>())
            {
                return;
            }

            StopMonitoring(deviceName);
        }

        private void StopMonitoring(string deviceName)
        {
            PriroraAssert.Assert(deviceName != null);
            if (Keepalive == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Keepalive Server is null.");
                return;
            }

            if (Keepalive.StopMonitoringDevice(deviceName))
            {
                return;
            }

            trace.TraceEvent(TraceEventType.Warning, 0, "Failed to deconfigure keep-alive for Dante device \"{0}\".", deviceName);
        }

        /// <summary>
        /// Stops each name the server monitors that no current driver has; does nothing without a
        /// server.
        /// </summary>
        public void HideStream()
        {
            if (Keepalive == null)
            {
                return;
            }

            HashSet<string> configuredNames = ConfiguredDeviceNames;
            // configuredNames is taken once before the loop, so every name is checked against the
            // same snapshot.
            foreach (string deviceName in Keepalive.DeviceNames.Where(name => !configuredNames.Contains(name)))
            {
                StopMonitoring(deviceName);
            }
        }

        /// <summary>
        /// Every driver sharing the reported name gets the same status; names with no driver are
        /// ignored.
        /// </summary>
        private void OnDeviceStatusUpdated(object sender, DeviceStatusEventArgs e)
        {
            PriroraAssert.Assert(e.DeviceName != null);
            DanteDeviceDriver[] deviceDrivers = deviceDriverLookup.GetDeviceDrivers(e.DeviceName, false);
            if (deviceDrivers.Length == 0)
            {
                return;
            }

            foreach (DanteDeviceDriver danteDeviceDriver in deviceDrivers)
            {
                danteDeviceDriver.DeviceNetworkStatus = e.Status;
            }
        }

        /// <summary>
        /// Adapters are registered before the server swap so the availability push made by the
        /// Keepalive setter already sees them. A null client clears the server.
        /// </summary>
        void BookmarkAttributeActivityService.UnregisterPartition(Client client)
        {
            RegisterForAdapterEvents();
            Keepalive = client?.KeepaliveServer;
        }

        private void RegisterForAdapterEvents()
        {
            IDictionary<NetworkId, ManagerInterface> configuredInterfaces = interfacesProvider.ConfiguredInterfaces;
            if (configuredInterfaces == null)
            {
                return;
            }

            lock (registeredAdapters)
            {
                foreach (KeyValuePair<NetworkId, ManagerInterface> keyValuePair in configuredInterfaces)
                {
                    string name = keyValuePair.Value.Name;
                    // Every NetAdapterId value is tried against each configured interface; an
                    // adapter matches when its config exists and its connection name equals the
                    // interface name by ordinal, case-sensitive comparison.
                    foreach (NetAdapterId netAdapterId in Enum.GetValues(typeof(NetAdapterId)) as NetAdapterId[])
                    {
                        // Skipping known adapters prevents a second subscription when registration
                        // runs again for a later client.
                        if (!registeredAdapters.Contains(netAdapterId))
                        {
                            AdapterConfig adapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(netAdapterId);
                            if (adapterConfig != null && adapterConfig.ConnectionName.Equals(name))
                            {
                                registeredAdapters.Add(netAdapterId);
                                adapterConfig.IpSettingsChanged += OnIpSettingsChanged;
                                trace.TraceEvent(TraceEventType.Information, 0, string.Format("Registered for events on {0} (\"{1}\").", netAdapterId, name));
                            }
                        }
                    }
                }
            }
        }

        private void UpdateNetworkConnectionAvailability()
        {
            bool available = false;
            lock (registeredAdapters)
            {
                foreach (NetAdapterId netAdapterId in registeredAdapters)
                {
                    AdapterConfig adapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(netAdapterId);
                    // A missing adapter config counts as not enabled.
                    bool? ipEnabled = ((adapterConfig != null) ? new bool?(adapterConfig.CurrentIpSettings.IpEnabled) : null);
                    if ((ipEnabled ?? false))
                    {
                        available = true;
                        break;
                    }
                }
            }

            // Sent after the lock is released; with no server the result is dropped.
            Keepalive?.InformDanteNetworkConnectionAvailable(available);
        }

        private void OnIpSettingsChanged(object sender, IpSettingsChangeEventArgs e)
        {
            UpdateNetworkConnectionAvailability();
        }
    }
}
