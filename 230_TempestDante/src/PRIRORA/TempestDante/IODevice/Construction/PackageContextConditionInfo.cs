/*
 * Links Dante routing devices to hosted device drivers by matching a driver's Name to the routing
 * device's provisional name, working from both sides. When a driver is integrated, the
 * HandleDeviceIntegrated override looks up a registered routing device by that name. When the
 * registry raises RegisteredDevice, the new routing device goes to every hosted driver with that
 * name. On DeregisteredDevice, it is cleared from every hosted driver that holds it. Every lookup
 * reads the live registry and the host's HostedDevices, so results reflect their state at the
 * moment of the call.
 */
using System.Diagnostics;
using System.Linq;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using PRIRORA.Severity;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Assigns Dante routing devices to the drivers of the same name and unassigns them when the routing device is deregistered.
    /// </summary>
    [Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PackageContextConditionInfo : DeviceComponentBuilder
    {
        #region Fields

        private readonly RoutingDeviceRegistry routingDeviceRegistry;

        private readonly DevicesHost devicesHost;

        #endregion

        #region Constructors

        [ImportingConstructor]
        public PackageContextConditionInfo(RoutingDeviceRegistry routingDeviceRegistry, DevicesHost devicesHost)
        {
            this.routingDeviceRegistry = routingDeviceRegistry;
            this.devicesHost = devicesHost;

            // Both handlers are attached during construction, so registry events raised from then
            // on reach this instance.
            routingDeviceRegistry.RegisteredDevice +=
                this.HandleRegisteredDevice;
            routingDeviceRegistry.DeregisteredDevice +=
                this.HandleDeregisteredDevice;
        }

        #endregion

        #region RoutingDevice assignement logic
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("TempestDante.IODevice.Routing.RoutingDeviceAssigner", SourceLevels.Information);

        private void AssignRoutingDeviceToNewDriver(DanteDeviceDriver newDriver)
        {
            // A null result means no routing device is registered under the driver's name; the
            // driver is then left unchanged.
            RoutingDevice routingDevice = this.routingDeviceRegistry.GetDeviceByProvisionalName(newDriver.Name);
            if (routingDevice == null)
            {
                trace.TraceEvent(
                    TraceEventType.Verbose, 0, "Found no routing device to assign {0} to.", newDriver);
                return;
            }
            // This overwrites whatever routing device the driver held before.
            newDriver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
            trace.TraceEvent(TraceEventType.Information, 0,
                "Assigned existing Dante routing device [{0}] to new driver [{1}].",
                routingDevice,
                newDriver);
        }

        private void AssignNewRoutingDeviceToDrivers(RoutingDevice routingDevice)
        {
            string provisionalName =
                routingDevice.Names.ProvisionalName;
            // Several drivers may share one name; each of them receives the same routing device in
            // the loop below.
            DanteDeviceDriver[] drivers =
                this.FindDriversByName(provisionalName);
            if (drivers.Length == 0)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "Found no existing drivers to assign {0} to.", provisionalName);
                return;
            }
            foreach (DanteDeviceDriver driver in drivers)
            {
                driver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
                trace.TraceEvent(TraceEventType.Information, 0,
                    "Assigned new Dante routing device [{0}] to existing driver [{1}].", routingDevice, driver);
            }
        }

        private void UnassignRoutingDevice(RoutingDevice routingDevice)
        {
            // The query is lazy and only changes a property on each driver, not the HostedDevices
            // collection it walks, so clearing inside the loop does not disturb the enumeration.
            foreach (
                DanteDeviceDriver driver in FindDriversByRoutingDevice(routingDevice)
                )
            {
                driver.DanteRoutingDeviceHost.RoutingDevice = null;
            }
        }

        private DanteDeviceDriver[] FindDriversByName(string name)
        {
            // Names are compared with string ==, which is ordinal and case-sensitive; for example
            // "Stage-1" does not match "stage-1".
            return this.devicesHost.HostedDevices.OfType<DanteDeviceDriver>()
                .Where(driver => driver.Name == name)
                .ToArray();
        }

        private IEnumerable<DanteDeviceDriver> FindDriversByRoutingDevice(RoutingDevice routingDevice)
        {
            return this.devicesHost.HostedDevices.OfType<DanteDeviceDriver>()
                .Where(driver => driver.DanteRoutingDeviceHost.RoutingDevice == routingDevice);
        }

        /// <summary>
        /// The base handling runs first, then the routing device lookup for the newly integrated
        /// driver.
        /// </summary>
        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceIntegrated(danteDeviceDriver);
            this.AssignRoutingDeviceToNewDriver(danteDeviceDriver);
        }

        #endregion

        private void HandleRegisteredDevice(object sender,
            RoutingDeviceEventArgs e)
        {
            this.AssignNewRoutingDeviceToDrivers(e.RoutingDevice);
        }

        private void HandleDeregisteredDevice(object sender,
            RoutingDeviceEventArgs e)
        {
            this.UnassignRoutingDevice(e.RoutingDevice);
        }
    }
}
