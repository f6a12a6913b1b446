/*
 * Pairs Dante device drivers hosted in DanteDevicesHost with routing devices by exact,
 * case-sensitive name: the driver's Name is compared with the routing device's provisional name.
 * Pairing runs from both sides. When a driver is integrated or renamed, it looks up an existing
 * routing device. When a routing device is created, it is given to every driver that already
 * carries its name. When a routing device is destroyed, drivers holding that exact object are
 * reset to null. Routing events are subscribed in the constructor, and integration and rename
 * arrive through DeviceComponentBuilder overrides that call the base first.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Routing;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutingDeviceAssigner : DeviceComponentBuilder
    {
        public RoutingDeviceAssigner()
        {
            // The part is created as shared, so these handlers are attached once and one instance
            // receives every routing device event.
            Devices.DeviceCreated += OnDeviceCreated;
            Devices.DeviceDestroyed += OnDeviceDestroyed;
        }

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("TempestDante.IODevice.Routing.RoutingDeviceAssigner", SourceLevels.Information);

        private void TryAssignExistingRoutingDeviceToNewDeviceDriver(DanteDeviceDriver abletonDeviceDriver)
        {
            PriroraAssert.Assert(abletonDeviceDriver != null);

            // If several routing devices share the name, FirstOrDefault takes the first one the
            // enumeration yields. If there is none, the driver stays unassigned until a matching
            // routing device is created and OnDeviceCreated reaches it.
            RoutingDevice routingDevice = RoutingDevice.GetAllRoutingDevices().FirstOrDefault(device => device.Names.ProvisionalName == abletonDeviceDriver.Name);
            if (routingDevice == null)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "TryAssignExistingRoutingDeviceToNewDeviceDriver: Found no routing device to assign {0} to.",
                    abletonDeviceDriver);
                return;
            }

            // Assigning overwrites whatever the host held before.
            abletonDeviceDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "TryAssignExistingRoutingDeviceToNewDeviceDriver: Assigned existing Dante routing device [{0}] to new driver [{1}].",
                routingDevice, abletonDeviceDriver);
        }

        private void TryAssignNewRoutingDeviceToExistingDeviceDrivers(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);

            string routingDeviceName = routingDevice.Names.ProvisionalName;

            // The lookup is by name, not by current assignment, so drivers that already hold
            // another routing device with the same name are reassigned to this one.
            DanteDeviceDriver[] deviceDrivers = GetAbletonDeviceDriversForDanteRoutingDevice(routingDeviceName);
            if (deviceDrivers.Length == 0)
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "TryAssignNewRoutingDeviceToExistingDeviceDrivers: Found no existing drivers to assign {0} to.",
                    routingDeviceName);
                return;
            }

            // NB: there may be more than one here if more than one device add command was sent for the same device name - which has been known to happen.
            foreach (var abletonDeviceDriver in deviceDrivers)
            {
                abletonDeviceDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "TryAssignNewRoutingDeviceToExistingDeviceDrivers: Assigned new Dante routing device [{0}] to existing driver [{1}].",
                    routingDevice, abletonDeviceDriver);
            }
        }

        private void DeassignRoutingDeviceFromDeviceDrivers(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);

            // Matching is by reference to the destroyed object rather than by name. A driver
            // renamed since pairing is still cleared, and drivers paired with a different device
            // of the same name keep theirs.
            foreach (var abletonDeviceDriver in GetAbletonDeviceDriversForDanteRoutingDevice(routingDevice))
            {
                abletonDeviceDriver.DanteRoutingDeviceHost.RoutingDevice = null;
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "DeassignRoutingDeviceFromDeviceDrivers: Deassigned Dante routing device [{0}] from driver [{1}].",
                    routingDevice, abletonDeviceDriver);
            }
        }

        /// <summary>
        /// Returns a materialised array that is empty when nothing matches, so callers can test
        /// Length. For example, routing device "Stage-1" matches drivers named exactly "Stage-1"
        /// but not "stage-1".
        /// </summary>
        private DanteDeviceDriver[] GetAbletonDeviceDriversForDanteRoutingDevice(string routingDeviceName)
        {
            PriroraAssert.Assert(!string.IsNullOrEmpty(routingDeviceName), "!string.IsNullOrEmpty(routingDeviceName)");
            DanteDeviceDriver[] deviceDrivers = DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>().Where(deviceDriver => deviceDriver.Name == routingDeviceName).ToArray();
            PriroraAssert.Assert(deviceDrivers != null, "deviceDrivers != null");
            return deviceDrivers;
        }

        /// <summary>
        /// Returns a deferred query whose filter runs while the caller iterates, so each driver is
        /// tested against its assignment at that moment.
        /// </summary>
        private IEnumerable<DanteDeviceDriver> GetAbletonDeviceDriversForDanteRoutingDevice(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null, "routingDevice != null");
            IEnumerable<DanteDeviceDriver> deviceDrivers = DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>().Where(deviceDriver => deviceDriver.DanteRoutingDeviceHost.RoutingDevice == routingDevice);
            PriroraAssert.Assert(deviceDrivers != null, "deviceDrivers != null");
            return deviceDrivers;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);
            // A newly integrated driver only looks for a routing device that already exists; one
            // created later reaches it through OnDeviceCreated.
            TryAssignExistingRoutingDeviceToNewDeviceDriver(danteDeviceDriver);
        }

        protected override void HandleDeviceNameChanged(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceNameChanged(danteDeviceDriver);
            // Only an unpaired driver is retried after a rename, so a paired driver keeps its
            // routing device even if the new name no longer matches. A null driver or host skips
            // the lookup.
            if (danteDeviceDriver?.DanteRoutingDeviceHost != null && danteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice == null)
                TryAssignExistingRoutingDeviceToNewDeviceDriver(danteDeviceDriver);
        }

        private void OnDeviceCreated(object sender, RoutingDeviceEventArgs e)
        {
            TryAssignNewRoutingDeviceToExistingDeviceDrivers(e.RoutingDevice);
        }

        private void OnDeviceDestroyed(object sender, RoutingDeviceEventArgs e)
        {
            DeassignRoutingDeviceFromDeviceDrivers(e.RoutingDevice);
        }
    }
}
