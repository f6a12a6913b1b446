/*
 * Links Dante routing devices to device drivers whose Name equals the routing device's
 * BrowsedName, exported to MEF as one shared DeviceComponentBuilder. Links form from both sides: a
 * driver that is integrated or renamed looks up an existing routing device, and a newly created
 * routing device is given to every integrated driver with that name. When a routing device is
 * destroyed, every driver holding it has its reference cleared. The constructor subscribes to the
 * creation and destruction events, so they are handled from construction on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Sets up assignment of routing devices to device drivers with a matching name.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(DeviceComponentBuilder))]
    internal sealed class RoutingDeviceAssigner : DeviceComponentBuilder
    {
        #region Private Static Fields

        private static readonly PRIRORA.Severity.SeverityTraceSource Tracer =
            new PRIRORA.Severity.SeverityTraceSource("TempestDante.IODevice.Routing.RoutingDeviceAssigner",
                SourceLevels.Information);
        #endregion

        #region Constructor

        public RoutingDeviceAssigner()
            : base()
        {
            Devices.DeviceCreated +=
                this.OnRoutingDeviceCreated;

            Devices.DeviceDestroyed +=
                this.OnRoutingDeviceDestroyed;
        }

        #endregion

        #region Private Member Functions

        /// <summary>
        /// Checks all existing routing devices for driver, and assigns one if found
        /// </summary>
        private void TryAssignExistingRoutingDeviceToNewDeviceDriver(DanteDeviceDriver deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);

            // FirstOrDefault takes the first routing device with the exact, case-sensitive name;
            // others with the same name are ignored.
            RoutingDevice routingDevice = RoutingDevice.GetAllRoutingDevices().FirstOrDefault(device => device.Names.BrowsedName == deviceDriver.Name);

            if (routingDevice == null)
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "TryAssignExistingRoutingDeviceToNewDeviceDriver: Found no routing device to assign {0} to.", deviceDriver);
                return;
            }

            // Overwrites whatever routing device the driver held before.
            deviceDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
            Tracer.TraceEvent(TraceEventType.Verbose, 0, "TryAssignExistingRoutingDeviceToNewDeviceDriver: Assigned existing Dante routing device [{0}] to new driver [{1}].", routingDevice, deviceDriver);
        }

        private void TryAssignNewRoutingDeviceToExistingDeviceDrivers(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);
            String routingDeviceName = routingDevice.Names.BrowsedName;

            // Only integrated drivers are matched; a null or empty BrowsedName fails the assert in
            // GetIntegratedDeviceDrivers.
            DanteDeviceDriver[] deviceDrivers = GetIntegratedDeviceDrivers(routingDeviceName);
            if (deviceDrivers.Length == 0)
            {
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "TryAssignNewRoutingDeviceToExistingDeviceDrivers: Found no existing drivers to assign {0} to.", routingDeviceName);
                return;
            }
            foreach (DanteDeviceDriver deviceDriver in deviceDrivers)
            {
                // Replaces any device the driver already held, so the most recently created device
                // with that name wins.
                deviceDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "TryAssignNewRoutingDeviceToExistingDeviceDrivers: Assigned new Dante routing device [{0}] to existing driver [{1}].", routingDevice, deviceDriver);
            }
        }

        private void DeassignRoutingDeviceFromDeviceDrivers(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null);

            // The query runs during this loop and matches by == on the routing device, not by
            // name, so drivers renamed since assignment are still cleared.
            foreach (var deviceDriver in GetDeviceDriversAssignedTo(routingDevice))
            {
                deviceDriver.DanteRoutingDeviceHost.RoutingDevice = null;
                Tracer.TraceEvent(TraceEventType.Verbose, 0, "DeassignRoutingDeviceFromDeviceDrivers: Deassigned Dante routing device [{0}] from driver [{1}].", routingDevice, deviceDriver);
            }
        }

        private DanteDeviceDriver[] GetIntegratedDeviceDrivers(string routingDeviceName)
        {
            PriroraAssert.Assert(!string.IsNullOrEmpty(routingDeviceName), "!string.IsNullOrEmpty(routingDeviceName)");

            DanteDeviceDriver[] deviceDrivers = DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>().Where(driver => driver.Name == routingDeviceName && driver.IsIntegrated).ToArray();
            PriroraAssert.Assert(deviceDrivers != null, "deviceDrivers != null");
            return deviceDrivers;
        }
        private IEnumerable<DanteDeviceDriver> GetDeviceDriversAssignedTo(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null, "routingDevice != null");

            // Deferred query: it reflects the hosted devices at the time it is enumerated, not
            // when this method returns.
            var deviceDrivers = DanteDevicesHost.Instance.HostedDevices.OfType<DanteDeviceDriver>().Where(driver => driver.DanteRoutingDeviceHost.RoutingDevice == routingDevice);
            PriroraAssert.Assert(deviceDrivers != null, "deviceDrivers != null");
            return deviceDrivers;
        }
        #endregion

        #region DeviceComponentBuilder Members

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            // Base handling runs first, then the lookup.
            base.HandleDeviceIntegrated(danteDeviceDriver);

            TryAssignExistingRoutingDeviceToNewDeviceDriver(danteDeviceDriver);
        }

        protected override void HandleDeviceNameChanged(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceNameChanged(danteDeviceDriver);

            // Only a driver with no routing device is reassigned; one already linked keeps its
            // device even if its new name no longer matches.
            if (danteDeviceDriver?.DanteRoutingDeviceHost != null && danteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice == null)
            {
                TryAssignExistingRoutingDeviceToNewDeviceDriver(danteDeviceDriver);
            }
        }

        #endregion

        #region Routing device arrival and departure handlers

        // Called when a routing device is created.
        private void OnRoutingDeviceCreated(object sender, RoutingDeviceEventArgs e)
        {
            TryAssignNewRoutingDeviceToExistingDeviceDrivers(e.RoutingDevice);
        }

        // Called when a routing device is destroyed.
        private void OnRoutingDeviceDestroyed(object sender, RoutingDeviceEventArgs e)
        {
            DeassignRoutingDeviceFromDeviceDrivers(e.RoutingDevice);
        }

        #endregion
    }
}
