/*
 * Manages keep-alive monitoring of Dante devices through the KeepaliveServer of a ConMon client,
 * and copies the server's status reports onto the matching drivers. The server arrives through
 * AspectTreeStubLoader.DisposeTemplate, which swaps it and moves the DeviceStatusUpdated handler
 * along with it. Each status event sets DeviceNetworkStatus on every driver whose addressPosition
 * matches the reported device name. DisconnectImage starts monitoring a driver's device, and
 * SelectActivity stops it once no other driver for that name remains. DetachBitmap stops
 * monitoring every name the server watches that no driver in the DeviceDriverLookup still uses.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.DanteDotNet;
    using PRIRORA.TempestDante.IODevice;
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Configures and deconfigures keep-alive monitoring of devices via the <see cref="KeepaliveServer"/> of a ConMon client.
    /// </summary>
    [Export(typeof(AspectTreeStubLoader))]
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ContextSetStubLoader : AspectTreeStubLoader
    {
        /// <summary>
        /// Supplies the drivers for each device name; every name-based lookup in this class goes
        /// through it.
        /// </summary>
        private readonly DeviceDriverLookup _driverLookup;

        /// <summary>
        /// The keep-alive server used to monitor devices.
        /// </summary>
        private PRIRORA.DanteDotNet.KeepaliveServer _keepaliveServer;
        
        private static readonly TraceSource _log = new SeverityTraceSource("TempestDante.IODevice.Comms.DevicesKeepaliveConfig", true);

        /// <summary>
        /// MEF calls this constructor with the shared DeviceDriverLookup export.
        /// </summary>
        [ImportingConstructor]
        private ContextSetStubLoader(

            DeviceDriverLookup handlerCollection)
        {
            _driverLookup = handlerCollection;
        }

        /// <summary>
        /// Gets or sets the keep-alive server, hooking and unhooking its device status notifications.
        /// </summary>
        private PRIRORA.DanteDotNet.KeepaliveServer KeepaliveServer
        {
            get { return _keepaliveServer; }
            set
            {
                // Assigning the same instance does nothing. Otherwise the old server's handler is
                // detached before the new one is attached, so at most one server feeds
                // OnDeviceStatusUpdated. A null value leaves no server hooked.
                if (object.ReferenceEquals(_keepaliveServer, value))
                {
                    return;
                }

                if (_keepaliveServer != null)
                {
                    _keepaliveServer.DeviceStatusUpdated -= OnDeviceStatusUpdated;
                }
                _keepaliveServer = value;
                if (_keepaliveServer != null)
                {
                    _keepaliveServer.DeviceStatusUpdated += OnDeviceStatusUpdated;
                }
            }
        }

        /// <summary>
        /// Gets the names of all devices that currently have drivers.
        /// </summary>
        private System.Collections.Generic.HashSet<string> DriverDeviceNames
        {
            get
            {
                var p = 
                            _driverLookup.AllDevices;
                
                // Several drivers of one device share an addressPosition, so they collapse into a
                // single entry in the set.
                return new System.Collections.Generic.HashSet<string>(p.Select(x => x.addressPosition).Distinct());
            }
        }

        /// <summary>
        /// Configures keep-alives for the specified <paramref name="driver"/> object, if it is supported.
        /// </summary>
        /// <param name="driver">The driver to act on.</param>
        
        public void DisconnectImage(DanteDeviceDriver driver)
        {
            var r = driver.addressPosition;
            // A device that is already monitored is left alone, so it is never started twice.
            if (this.KeepaliveServer.IsMonitoringDevice(r))
            {
                return;
            }

            if (this.KeepaliveServer.StartMonitoringDevice(r))
            {
                return;
            }

            // Reached only when StartMonitoringDevice returns false. The failure goes to both the
            // local and the system event trace, and the driver is marked Offline because it has no
            // keep-alive to report its state.
            _log.TraceEvent(TraceEventType.Error, 0, "Unable to configure keep-alive for {0}.", r);
            PRIRORA.TempestDante.Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to configure keep-alive for Dante device \"{0}\".", r);
            driver.DeviceNetworkStatus = PRIRORA.DanteDotNet.Browsing.DeviceNetworkStatus.Offline;
        }

        /// <summary>
        /// Deconfigures keep-alives for the specified <paramref name="driver"/> object, unless another driver still exists for the same device.
        /// </summary>
        /// <param name="driver">The driver to act on.</param>
        
        public void SelectActivity(DanteDeviceDriver driver)
        {
            var t = driver.addressPosition;
            // Finds every driver registered under the same device name, which can include the one
            // being removed.
            var drivers = this._driverLookup.GetDeviceDrivers(t, false);

            // Other drivers of the same device still need its keep-alive.
            if (drivers.Except(new [] { driver }).Any())
            {
                return;
            }

            // Example: drivers A and B share "dev1". Removing A leaves B, so monitoring stays on.
            // Removing B later finds only B itself, so monitoring stops.
            this.StopMonitoring(t);
        }

        private void StopMonitoring(string deviceName)
        {
            // With no server hooked, the stop request is only logged and then dropped.
            if (this.KeepaliveServer == null)
            {
                _log.TraceEvent(TraceEventType.Error, 0, "Keepalive Server is null.");
                return;
            }

            // A failed stop is logged as a warning and changes no driver status.
            if (this.KeepaliveServer.StopMonitoringDevice(deviceName))
            {
                return;
            }

            _log.TraceEvent(TraceEventType.Warning, 0, "Unable to deconfigure keep-alive for {0}.", deviceName);
            PRIRORA.TempestDante.Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to deconfigure keep-alive for Dante device \"{0}\".", deviceName);
        }

        private void UpdateDriverStatuses(string deviceName, PRIRORA.DanteDotNet.Browsing.DeviceNetworkStatus status)
        {
            var drivers = _driverLookup.GetDeviceDrivers(deviceName, false);
            // Status reports for names with no drivers are ignored and leave no system event.
            if (drivers.Length == 0)
            {
                return;
            }

            // The status name is lowercased for the message, so Offline appears as "offline".
            PRIRORA.TempestDante.Tracing.SystemEventsTraceSource.TraceEvent(TraceEventType.Information, 0, "Dante keep-alive system reports that device \"{0}\" has entered the {1} state.", deviceName, status.ToString().ToLower());
            foreach (var driver in drivers)
            {
                driver.DeviceNetworkStatus = status;
            }
        }

        /// <summary>
        /// Deconfigures keep-alives for all monitored devices that no longer have a driver.
        /// </summary>
        
        public void DetachBitmap()
        {
            var filter = new UnknownNameFilter();
            filter.knownNames = DriverDeviceNames;

            // The field is read once. With no server there is nothing to deconfigure.
            var keepaliveServer = _keepaliveServer;
            if (keepaliveServer == null)
            {
                return;
            }

            // Example: the server watches "a" and "b", and drivers exist only for "a". Only "b" is
            // stopped.
            foreach (var deviceName in keepaliveServer.DeviceNames.Where(filter.IsUnknown))
            {
                this.StopMonitoring(deviceName);
            }
        }

        private void OnDeviceStatusUpdated(object sender, PRIRORA.DanteDotNet.Browsing.DeviceStatusEventArgs args)
        {
            _log.TraceEvent(TraceEventType.Information, 0, "KeepaliveServer_DeviceStatusUpdated({0})", args);
            this.UpdateDriverStatuses(args.DeviceName, args.Status);
        }

        void AspectTreeStubLoader.DisposeTemplate(PRIRORA.DanteDotNet.ConMon.Client client)
        {
            // A null client clears the server, which also unhooks the status handler.
            this.KeepaliveServer = client?.KeepaliveServer;
        }
        
        /// <summary>
        /// Holds the driver-name set so its IsUnknown test can be passed to Where as a method
        /// group.
        /// </summary>
        private sealed class UnknownNameFilter
        {
            public System.Collections.Generic.HashSet<string> knownNames;

                    public bool IsUnknown(string deviceName)
            {
                return !this.knownNames.Contains(deviceName);
            }
        }
    }
}
