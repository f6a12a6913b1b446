/*
 * Keeps each hosted Dante device driver linked to the routing device whose provisional name equals
 * the driver's name. Links are made from both sides. When a driver is integrated or renamed, it
 * searches the existing routing devices. When a routing device is created, it is pushed to every
 * driver that already carries that name. When a routing device is destroyed, every driver holding
 * it has its link cleared. Routing device events arrive through static events subscribed in the
 * constructor, and driver events arrive through overrides of the base builder's handlers.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Exported as a shared MEF part, so a container makes one instance and the static event
    /// subscriptions below are made once for it.
    /// </summary>
    [Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutingDeviceAssigner : DeviceComponentBuilder
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("TempestDante.IODevice.Routing.RoutingDeviceAssigner", SourceLevels.Information);

        /// <summary>
        /// The handlers are attached here, so routing devices created before this constructor runs
        /// are only found later by the driver-side search.
        /// </summary>
        public RoutingDeviceAssigner()
        {
            DanteDotNet.Routing.Devices.DeviceCreated += HandleRoutingDeviceCreated;
            DanteDotNet.Routing.Devices.DeviceDestroyed += HandleRoutingDeviceDestroyed;
        }

        private void TryAssignExistingRoutingDeviceToNewDeviceDriver(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);
            // Names are compared with ordinal, case-sensitive string equality. If several routing
            // devices share the name, the first in GetAllRoutingDevices order wins. The cast
            // throws if an entry is not a SolteRen.Routing.Device.
            RoutingDevice routingDevice = RoutingDevice.GetAllRoutingDevices()
                .FirstOrDefault(device => ((SolteRen.Routing.Device)device).Names.ProvisionalName == deviceDriver.Name);

            if (routingDevice == null)
            {
                Log.TraceEvent(TraceEventType.Verbose, 0, "TryAssignExistingRoutingDeviceToNewDeviceDriver: Found no routing device to assign {0} to.", deviceDriver);
                return;
            }

            deviceDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
            Log.TraceEvent(TraceEventType.Verbose, 0, "TryAssignExistingRoutingDeviceToNewDeviceDriver: Assigned existing Dante routing device [{0}] to new driver [{1}].", routingDevice, deviceDriver);
        }

        private void TryAssignNewRoutingDeviceToExistingDeviceDrivers(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);

            string routingDeviceName = ((SolteRen.Routing.Device)routingDevice).Names.ProvisionalName;
            // Unlike the driver-side search, every driver with that name receives the same routing
            // device, so two drivers with one name share one link.
            DanteDeviceDriver[] deviceDrivers = GetDeviceDrivers(routingDeviceName);

            if (deviceDrivers.Length == 0)
            {
                Log.TraceEvent(TraceEventType.Verbose, 0, "TryAssignNewRoutingDeviceToExistingDeviceDrivers: Found no existing drivers to assign {0} to.", routingDeviceName);
                return;
            }

            foreach (DanteDeviceDriver deviceDriver in deviceDrivers)
            {
                deviceDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
                Log.TraceEvent(TraceEventType.Verbose, 0, "TryAssignNewRoutingDeviceToExistingDeviceDrivers: Assigned new Dante routing device [{0}] to existing driver [{1}].", routingDevice, deviceDriver);
            }
        }

        private void DeassignRoutingDeviceFromDeviceDrivers(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);
            // Only drivers whose current link compares equal to this device are cleared; drivers
            // linked elsewhere are untouched.
            foreach (DanteDeviceDriver deviceDriver in GetDeviceDriversAssignedTo(routingDevice))
            {
                deviceDriver.DanteRoutingDeviceHost.RoutingDevice = null;
                Log.TraceEvent(TraceEventType.Verbose, 0, "DeassignRoutingDeviceFromDeviceDrivers: Deassigned Dante routing device [{0}] from driver [{1}].", routingDevice, deviceDriver);
            }
        }

        private DanteDeviceDriver[] GetDeviceDrivers(string routingDeviceName)
        {
            // Expects a non-empty name, so a routing device whose provisional name is null or
            // empty trips this assertion.
            PriroraAssert.Assert(!string.IsNullOrEmpty(routingDeviceName), "!string.IsNullOrEmpty(routingDeviceName)");
            DanteDeviceDriver[] deviceDrivers = DevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>()
                .Where(deviceDriver => deviceDriver.Name == routingDeviceName)
                .ToArray();
            PriroraAssert.Assert(deviceDrivers != null, "deviceDrivers != null");
            return deviceDrivers;
        }

        private IEnumerable<DanteDeviceDriver> GetDeviceDriversAssignedTo(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null, "routingDevice != null");
            // Returns a deferred query: the filter runs during the caller's foreach and reads each
            // driver's link at that moment.
            IEnumerable<DanteDeviceDriver> deviceDrivers = DevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>()
                .Where(driver => driver.DanteRoutingDeviceHost.RoutingDevice == routingDevice);
            PriroraAssert.Assert(deviceDrivers != null, "deviceDrivers != null");
            return deviceDrivers;
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);
            TryAssignExistingRoutingDeviceToNewDeviceDriver(danteDeviceDriver);
        }

        protected override void HandleDeviceNameChanged(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceNameChanged(danteDeviceDriver);
            // Only an unlinked driver is searched again after a rename. A linked driver keeps its
            // routing device even if the new name no longer matches: a driver renamed from A to B
            // while linked to routing device A stays linked to A.
            if (danteDeviceDriver?.DanteRoutingDeviceHost != null && danteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice == null)
                TryAssignExistingRoutingDeviceToNewDeviceDriver(danteDeviceDriver);
        }

        private void HandleRoutingDeviceCreated(object sender, RoutingDeviceEventArgs e)
        {
            TryAssignNewRoutingDeviceToExistingDeviceDrivers(e.RoutingDevice);
        }

        private void HandleRoutingDeviceDestroyed(object sender, RoutingDeviceEventArgs e)
        {
            DeassignRoutingDeviceFromDeviceDrivers(e.RoutingDevice);
        }
    }
}
