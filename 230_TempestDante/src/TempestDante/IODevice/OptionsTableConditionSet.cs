/*
 * Keeps a keepalive server's monitored device names in step with the Dante device drivers and
 * copies its status reports back to them. ClosePage hooks IP-settings events on adapters matching
 * the configured interfaces, then installs the client's keepalive server, which moves the status
 * subscription and reports whether any hooked adapter has IP enabled. AddAspect starts monitoring
 * a driver's name, BatchBuildPackage stops it once no other driver shares that name, and
 * AttachResource drops names no known driver has.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class OptionsTableConditionSet : ReferenceFactoryConditionSet
    {
        private KeepaliveServer keepaliveServer;
        /// <summary>
        /// Adapters whose IpSettingsChanged is already hooked, guarded by locking the set; entries
        /// are only ever added, so each adapter is hooked once.
        /// </summary>
        private readonly HashSet<NetAdapterId> registeredAdapters = new HashSet<NetAdapterId>();
        private static readonly TraceSource Tracer = new SeverityTraceSource("TempestDante.DevicesKeepaliveConfig", SourceLevels.Information);
        public OptionsTableConditionSet() {}
        /// <summary>
        /// Setting the same server again does nothing; a change unhooks the old server's status
        /// event before hooking the new one, then pushes the current availability to it.
        /// </summary>
        private KeepaliveServer Server {
            get { return keepaliveServer; }
            set {
                if (keepaliveServer == value)
                    return;
                if (keepaliveServer != null)
                    keepaliveServer.DeviceStatusUpdated -= OnDeviceStatusUpdated;
                keepaliveServer = value;
                if (keepaliveServer != null)
                    keepaliveServer.DeviceStatusUpdated += OnDeviceStatusUpdated;
                UpdateNetworkConnectionAvailability();
            }
        }
        /// <summary>
        /// A fresh set is built from every driver the lookup knows on each read; AttachResource
        /// reads it once before filtering.
        /// </summary>
        private HashSet<string> KnownDeviceNames {
            get {
                return new HashSet<string>(DeviceDriverLookup.Instance.AllDevices.Select(device => device.Name).Distinct());
            }
        }
        public void AddAspect(DanteDeviceDriver driver)
        {
            if (driver == null) {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Device Driver is null.");
                return;
            }
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "Starting Keepalive for device ({0})", driver.Name);
            string name = driver.Name;
            if (Server == null) {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Keepalive Server is null.");
                return;
            }
            // A name already monitored isn't started again; the driver instead takes the server's
            // current status, or Offline when the server has none for that name.
            if (Server.IsMonitoringDevice(name)) {
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "Keepalive is already started, so finding out the current state of the device.");
                driver.DeviceNetworkStatus = Server.GetDeviceNetworkStatus(name) ?? DeviceNetworkStatus.Offline;
                return;
            }
            // On success the driver's status is left for a later DeviceStatusUpdated event to set;
            // only a failed start marks it Offline.
            if (Server.StartMonitoringDevice(name))
                return;
            Tracer.TraceEvent(TraceEventType.Error, 0, "Failed to start keep-alive for Dante device \"{0}\".", name);
            driver.DeviceNetworkStatus = DeviceNetworkStatus.Offline;
        }
        public void BatchBuildPackage(DanteDeviceDriver driver)
        {
            PriroraAssert.Assert(driver != null);
            string name = driver.Name;
            // Monitoring is by name, so it stays on while any other driver still has the same
            // name; only an empty result after excluding this driver lets it stop.
            if (DeviceDriverLookup.Instance.GetDeviceDrivers(name, false).Except(new[] { driver }).Any())
                return;
            StopMonitoring(name);
        }
        public void AttachResource()
        {
            // Stops monitoring any name the server watches that no longer belongs to a known
            // driver. Nothing is done while no server is set.
            if (keepaliveServer == null)
                return;
            HashSet<string> known = KnownDeviceNames;
            foreach (string name in keepaliveServer.DeviceNames.Where(deviceName => !known.Contains(deviceName)))
                StopMonitoring(name);
        }
        private void StopMonitoring(string name)
        {
            PriroraAssert.Assert(name != null);
            if (Server == null) {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Keepalive Server is null.");
                return;
            }
            if (Server.StopMonitoringDevice(name))
                return;
            Tracer.TraceEvent(TraceEventType.Warning, 0, "Failed to stop keep-alive for Dante device \"{0}\".", name);
        }
        private void OnDeviceStatusUpdated(object sender, DeviceStatusEventArgs args)
        {
            PriroraAssert.Assert(args.DeviceName != null);
            // Several drivers can share one name and each gets the reported status; an unknown
            // name returns before the device factory is told.
            DanteDeviceDriver[] drivers = DeviceDriverLookup.Instance.GetDeviceDrivers(args.DeviceName, false);
            if (drivers.Length == 0)
                return;
            foreach (DanteDeviceDriver driver in drivers)
                driver.DeviceNetworkStatus = args.Status;
            ProcessorProvider.Instance.Processor.DeviceFactory?.HandleDeviceStatusUpdated(args);
        }
        void ReferenceFactoryConditionSet.ClosePage(PRIRORA.DanteDotNet.ConMon.Client client)
        {
            // Adapters are registered before the server is set, because the Server setter
            // immediately computes availability from the registered adapters.
            RegisterForAdapterEvents();
            // A null client clears the server and unhooks its status event.
            Server = client?.KeepaliveServer;
        }
        private void RegisterForAdapterEvents()
        {
            if (PRIRORA.TempestDante.NetworkConfig.NicsSelectionInitialiser.Instance.ConfiguredInterfaces == null) {
                // A missing configuration is logged as an error only when running on a console,
                // and otherwise at Verbose.
                TraceEventType level = (ProcessUtil.IsOnAConsole ? TraceEventType.Error : TraceEventType.Verbose);
                Tracer.TraceEvent(level, 0, "No configured network interfaces on which to register for events.");
                return;
            }
            lock (registeredAdapters) {
                bool registered = false;
                foreach (KeyValuePair<NetworkId, SolteRen.ConMon.ManagerInterface> entry in PRIRORA.TempestDante.NetworkConfig.NicsSelectionInitialiser.Instance.ConfiguredInterfaces) {
                    string connectionName = entry.Value.Name;
                    // Every adapter id is checked against each configured connection name; an
                    // adapter that matches none stays unregistered and is tried again on a later
                    // call.
                    foreach (NetAdapterId adapterId in Enum.GetValues(typeof(NetAdapterId))) {
                        if (!registeredAdapters.Contains(adapterId)) {
                            AdapterConfig config = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterId);
                            if (config != null && config.ConnectionName.Equals(connectionName)) {
                                registeredAdapters.Add(adapterId);
                                config.IpSettingsChanged += OnIpSettingsChanged;
                                registered = true;
                            }
                        }
                    }
                }
                // The error is raised when this call registered nothing new, which includes the
                // case where every matching adapter was already registered earlier.
                if (!registered)
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Unable to register for events on any configured network interface.");
            }
        }
        private void UpdateNetworkConnectionAvailability()
        {
            bool available = false;
            lock (registeredAdapters) {
                foreach (NetAdapterId adapterId in registeredAdapters) {
                    var ipEnabled = Singleton<NetworkAdapters>.Instance.GetAdapterConfig(adapterId)?.CurrentIpSettings.IpEnabled;
                    // Availability becomes true as soon as one registered adapter reports IP
                    // enabled; an adapter with no config counts as not enabled.
                    if (ipEnabled.HasValue && ipEnabled == true) {
                        available = true;
                        break;
                    }
                }
            }
            Server?.InformDanteNetworkConnectionAvailable(available);
        }
        private void OnIpSettingsChanged(object sender, IpSettingsChangeEventArgs args) => UpdateNetworkConnectionAvailability();
    }
}
