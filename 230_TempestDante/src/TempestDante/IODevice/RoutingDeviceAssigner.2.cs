/*
 * Links Dante device drivers to routing devices by name: a driver whose Name equals a routing
 * device's Names.ProvisionalName gets that device in its DanteRoutingDeviceHost. Links are made
 * from both sides, when a driver is integrated or renamed while unlinked and when a routing device
 * is created. When a routing device is destroyed, the link is removed from each driver that holds
 * it. Drivers are found by scanning DanteDevicesHost.Instance.HostedDevices each time, so no
 * lookup state is kept here.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    // Shared creation gives one instance per composition container, so the constructor's event
    // subscriptions are made once and kept for the instance's lifetime, with no unsubscribe.
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DeviceComponentBuilder))]
    // ReSharper disable once InconsistentNaming
    #region RoutingDeviceAssigner - manages the relationship between Routing and Device entities

    sealed class RoutingDeviceAssigner : DeviceComponentBuilder
    {
        public RoutingDeviceAssigner()
        {
            Devices.DeviceCreated += HandleRoutingDeviceCreated;
            Devices.DeviceDestroyed += HandleRoutingDeviceDestroyed;
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TempestDante.IODevice.Routing.RoutingDeviceAssigner", SourceLevels.Information);

        /// <summary>
        /// Takes the first routing device from GetAllRoutingDevices whose provisional name matches,
        /// so when several share a name the order of that list decides. No IsIntegrated filter is
        /// applied here; the callers decide when to try.
        /// </summary>
        private void TryAssignExistingRoutingDeviceToNewDeviceDriver(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);
            RoutingDevice routingDevice = RoutingDevice.GetAllRoutingDevices().FirstOrDefault(candidate => candidate.Names.ProvisionalName == deviceDriver.Name);
            if (routingDevice == null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "TryAssignExistingRoutingDeviceToNewDeviceDriver: Found no routing device to assign {0} to.", deviceDriver);
                return;
            }

            deviceDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
            trace.TraceEvent(TraceEventType.Verbose, 0, "TryAssignExistingRoutingDeviceToNewDeviceDriver: Assigned existing Dante routing device [{0}] to new driver [{1}].", routingDevice, deviceDriver);
        }

        /// <summary>
        /// Every integrated driver with the matching name gets the same routing device, replacing
        /// any it already had.
        /// </summary>
        private void TryAssignNewRoutingDeviceToExistingDeviceDrivers(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);
  

            string routingDeviceName = routingDevice.Names.ProvisionalName;
            DanteDeviceDriver[] deviceDrivers = GetIntegratedDeviceDrivers(routingDeviceName);

            if (deviceDrivers.Length == 0)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "TryAssignNewRoutingDeviceToExistingDeviceDrivers: Found no existing drivers to assign {0} to.", routingDeviceName);
                return;
            }

            foreach (DanteDeviceDriver deviceDriver in deviceDrivers)
            {
                deviceDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
                trace.TraceEvent(TraceEventType.Verbose, 0, "TryAssignNewRoutingDeviceToExistingDeviceDrivers: Assigned new Dante routing device [{0}] to existing driver [{1}].", routingDevice, deviceDriver);
            }
        }

        private void DeassignRoutingDeviceFromDeviceDrivers(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);

            // The query is deferred and runs as the loop walks it; setting RoutingDevice to null
            // changes only the driver, not HostedDevices, so the walk goes on over the remaining
            // drivers.
            foreach (DanteDeviceDriver deviceDriver in GetDeviceDriversAssignedTo(routingDevice))
            {
                deviceDriver.DanteRoutingDeviceHost.RoutingDevice = null;
                trace.TraceEvent(TraceEventType.Verbose, 0, "DeassignRoutingDeviceFromDeviceDrivers: Deassigned Dante routing device [{0}] from driver [{1}].", routingDevice, deviceDriver);
            }
        }
        private DanteDeviceDriver[] GetIntegratedDeviceDrivers(string routingDeviceName)
        {
            // Requires a non-empty name, so a routing device must have a provisional name before
            // it reaches this lookup.
            PriroraAssert.Assert(!string.IsNullOrEmpty(routingDeviceName), "!string.IsNullOrEmpty(routingDeviceName)");
            DanteDeviceDriver[] deviceDrivers = DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>().Where(deviceDriver => deviceDriver.Name == routingDeviceName && deviceDriver.IsIntegrated).ToArray();
            PriroraAssert.Assert(deviceDrivers != null, "deviceDrivers != null");
            return deviceDrivers;
        }
        private System.Collections.Generic.IEnumerable<DanteDeviceDriver> GetDeviceDriversAssignedTo(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null, "routingDevice != null");
            System.Collections.Generic.IEnumerable<DanteDeviceDriver> deviceDrivers = DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>().Where(deviceDriver => deviceDriver.DanteRoutingDeviceHost.RoutingDevice == routingDevice);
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
            // Only unlinked drivers are matched again, so a driver renamed while linked keeps its
            // current routing device.
            if (danteDeviceDriver?.DanteRoutingDeviceHost !=null && danteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice == null)
            {
                TryAssignExistingRoutingDeviceToNewDeviceDriver(danteDeviceDriver);
            }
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
    #endregion
}
