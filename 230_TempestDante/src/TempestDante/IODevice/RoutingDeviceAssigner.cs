/*
 * Pairs Dante device drivers with routing devices whose browsed name equals the driver name,
 * working from both sides. When a driver is integrated, or renamed while it holds no device, it
 * searches the existing routing devices; when a routing device is created it goes to every
 * integrated driver of that name, and when one is destroyed it is removed from every driver that
 * holds it. Pairing is only a matter of setting the host's RoutingDevice property, which handles
 * subscriptions and channel work.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutingDeviceAssigner : DeviceComponentBuilder
    {
        /// <summary>
        /// Subscribes on construction, so routing devices created before then are reached only
        /// through the driver-side lookup in TryAssignExistingRoutingDeviceToNewDeviceDriver.
        /// </summary>
        public RoutingDeviceAssigner() {
            Devices.DeviceCreated += OnDeviceCreated;
            Devices.DeviceDestroyed += OnDeviceDestroyed;
        }
        
        private static readonly SeverityTraceSource TraceLog = 
            new SeverityTraceSource(
                "TempestDante.IODevice.Routing.RoutingDeviceAssigner", SourceLevels.Information);
        
        private void TryAssignExistingRoutingDeviceToNewDeviceDriver(DanteDeviceDriver driver) {
            PriroraAssert.Assert(driver != null);
            // Takes the first routing device whose browsed name equals the driver name by ordinal
            // comparison; later devices with the same name are ignored.
            RoutingDevice device = RoutingDevice.GetAllRoutingDevices().FirstOrDefault(routingDevice => routingDevice.Names.BrowsedName == driver.Name);

            if (device == null) {
                TraceLog.TraceEvent(
                    TraceEventType.Verbose, 
                    0,
                    "TryAssignExistingRoutingDeviceToNewDeviceDriver: Found no routing device to assign {0} to.",
                    driver);
                
                return;
            }

            // Replaces any device the host held before, which detaches it and clears its
            // assignments.
            driver.DanteRoutingDeviceHost.RoutingDevice = device;
            TraceLog.TraceEvent(
                TraceEventType.Verbose, 
                0,
                "TryAssignExistingRoutingDeviceToNewDeviceDriver: Assigned existing Dante routing device [{0}] to new driver [{1}].", 
                device, 
                driver);
            
        }

        private void TryAssignNewRoutingDeviceToExistingDeviceDrivers(RoutingDevice device) {
            PriroraAssert.Assert(device != null);

            string deviceName = device.Names.BrowsedName;

            // Only integrated drivers are returned, and the assert requires a non-empty browsed
            // name.
            var deviceDrivers = GetIntegratedDeviceDrivers( deviceName );
            if (deviceDrivers.Length == 0) {
                TraceLog.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "TryAssignNewRoutingDeviceToExistingDeviceDrivers: Found no existing drivers to assign {0} to.", 
                    deviceName);
                return;
            }
            
            foreach (DanteDeviceDriver driver in deviceDrivers) {
                // Every matching driver gets the same device, so one routing device can be shared
                // by several hosts.
                driver.DanteRoutingDeviceHost.RoutingDevice = device;
                
                TraceLog.TraceEvent(
                    TraceEventType.Verbose, 
                    0,
                    "TryAssignNewRoutingDeviceToExistingDeviceDrivers: Assigned new Dante routing device [{0}] to existing driver [{1}].", 
                    device, 
                    driver);
            }
        }

        private void DeassignRoutingDeviceFromDeviceDrivers(RoutingDevice device) {
            PriroraAssert.Assert(device != null);
            
            // The query is evaluated lazily as the loop runs, matching drivers whose host
            // currently holds this exact device.
            foreach (DanteDeviceDriver driver in GetDeviceDriversUsing( device ) ) {
                driver.DanteRoutingDeviceHost.RoutingDevice = null;
                
                TraceLog.TraceEvent(
                    TraceEventType.Verbose, 
                    0,
                    "DeassignRoutingDeviceFromDeviceDrivers: Deassigned Dante routing device [{0}] from driver [{1}].", 
                    device, 
                    driver);
            }
        }

        private DanteDeviceDriver[] GetIntegratedDeviceDrivers(string routingDeviceName) {
            PriroraAssert.Assert(!string.IsNullOrEmpty(routingDeviceName), "!string.IsNullOrEmpty(routingDeviceName)");

            DanteDeviceDriver[] drivers = DanteDevicesHost
                .Instance
                .HostedDevices
                .OfType<DanteDeviceDriver>()
                .Where(driver => driver.Name == routingDeviceName && driver.IsIntegrated)
                .ToArray();

            PriroraAssert.Assert(drivers != null, "deviceDrivers != null");
            return drivers;
        }

        private System.Collections.Generic.IEnumerable<DanteDeviceDriver> GetDeviceDriversUsing(RoutingDevice device)
        {
            PriroraAssert.Assert(device != null, "routingDevice != null");
            
            var deviceDrivers = DanteDevicesHost
                .Instance
                .HostedDevices
                .OfType<DanteDeviceDriver>()
                .Where(driver => driver.DanteRoutingDeviceHost.RoutingDevice == device) as System.Collections.Generic.IEnumerable<DanteDeviceDriver>;

            PriroraAssert.Assert(deviceDrivers != null, "deviceDrivers != null");
            return deviceDrivers;
        }

        /// <summary>
        /// Called when the specified <see cref="danteDeviceDriver"/> has been integrated,
        /// and can be used for audio routing.
        /// </summary>
        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);
            // Base handling runs first, then the lookup for a routing device of the same name.
            TryAssignExistingRoutingDeviceToNewDeviceDriver(danteDeviceDriver);
        }

        /// <summary>
        /// Called when a device name of the specified <see cref="danteDeviceDriver"/> has been changed.
        /// </summary>
        protected override void HandleDeviceNameChanged(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceNameChanged(danteDeviceDriver);

            // Do not attempt to reassign the routing device if it is currently in use.
            if (danteDeviceDriver?.DanteRoutingDeviceHost != null && danteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice == null) {
                TryAssignExistingRoutingDeviceToNewDeviceDriver(danteDeviceDriver);
            }
        }

        private void OnDeviceCreated(object sender, RoutingDeviceEventArgs e)
        {
            // Each newly created routing device is offered to the integrated drivers of the same
            // name.
            TryAssignNewRoutingDeviceToExistingDeviceDrivers(e.RoutingDevice);
        }

        private void OnDeviceDestroyed(object sender, RoutingDeviceEventArgs e)
        {
            // A destroyed device is removed from every host holding it, which clears those hosts'
            // channel assignments.
            DeassignRoutingDeviceFromDeviceDrivers(e.RoutingDevice);
        }
    }
}
