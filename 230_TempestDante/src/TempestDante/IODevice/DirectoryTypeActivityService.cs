/*
 * Links Dante device drivers hosted in DevicesHost to routing devices in RoutingDeviceRegistry by
 * matching the driver's Name with the routing device's provisional name. Linking works in both
 * directions: when a driver is integrated it looks up a routing device by its name, and when the
 * registry raises RegisteredDevice every hosted driver with that provisional name gets the new
 * device. DeregisteredDevice clears the link on each driver that points at the removed device. The
 * registry subscriptions are made in the constructor and are not removed anywhere in this class.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.Severity;
using System.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof (DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    // This builder is responsible for assigning newly registered devices to existing drivers with matching
    // provisional name, and newly created drivers to existing Dante devices with matching provisional name.

    // ReSharper disable once UnusedMember.Global - This class is instantiated by MEF.
    internal sealed class DirectoryTypeActivityService : DeviceComponentBuilder
    {
        private readonly RoutingDeviceRegistry
            routingDeviceRegistry;

        private readonly DevicesHost devicesHost;

        [ImportingConstructor]
        public DirectoryTypeActivityService(RoutingDeviceRegistry registry,
            DevicesHost host)
        {
            this.routingDeviceRegistry = registry;
            this.devicesHost = host;

            // Subscribing here catches routing devices registered after construction; devices
            // already registered are reached only when a driver is integrated.
            registry.RegisteredDevice += OnRegisteredDevice;
            registry.DeregisteredDevice += OnDeregisteredDevice;
        }

        private static readonly SeverityTraceSource
            trace =
                new SeverityTraceSource(
                    "TempestDante.IODevice.Routing.RoutingDeviceAssigner",
                    System.Diagnostics.SourceLevels.Information);

        private void AssignRoutingDeviceToDriver(DanteDeviceDriver driver)
        {
            var routingDevice = routingDeviceRegistry.GetDeviceByProvisionalName(driver.Name);
            // A driver with no matching routing device keeps its current link and can still be
            // linked later when the registry reports a device with that name.
            if (routingDevice == null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    "Found no routing device to assign {0} to.",
                    driver);
                return;
            }

            // Setting RoutingDevice replaces any earlier link on the driver.
            driver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
            trace.TraceEvent(TraceEventType.Information, 0,
                "Assigned existing Dante routing device [{0}] to new driver [{1}].",
                routingDevice, driver);
        }

        private void AssignDriversToRoutingDevice(RoutingDevice routingDevice)
        {
            var provisionalName = routingDevice.Names.ProvisionalName;
            var drivers = FindDriversByName(provisionalName);
            if (drivers.Length == 0)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0,
                    "Found no existing drivers to assign {0} to.",
                    provisionalName);
                return;
            }

            // Several drivers may share one provisional name, and each of them gets the same
            // routing device.
            foreach (var driver in drivers)
            {
                driver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;
                trace.TraceEvent(TraceEventType.Information, 0,
                    "Assigned new Dante routing device [{0}] to existing driver [{1}].",
                    routingDevice, driver);
            }
        }

        private void UnassignRoutingDevice(RoutingDevice routingDevice)
        {
            foreach (var driver in FindDriversByRoutingDevice(routingDevice))
            {
                driver.DanteRoutingDeviceHost.RoutingDevice = null;
            }
        }

        /// <summary>
        /// Names are compared with string ==, which is ordinal and case-sensitive, so a name that
        /// differs only in case does not match.
        /// </summary>
        private DanteDeviceDriver[] FindDriversByName(string name)
        {
            return devicesHost
                .HostedDevices.OfType<DanteDeviceDriver>()
                .Where(danteDeviceDriver => danteDeviceDriver.Name == name).ToArray();
        }

        private IEnumerable<DanteDeviceDriver>
            FindDriversByRoutingDevice(RoutingDevice routingDevice)
        {
            // The query is lazy, so HostedDevices is read while the caller iterates.
            return devicesHost
                .HostedDevices.OfType<DanteDeviceDriver>()
                .Where(danteDeviceDriver => danteDeviceDriver.DanteRoutingDeviceHost.RoutingDevice == routingDevice);
        }

        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            // Base handling runs first, then every integrated driver is matched by name.
            base.HandleDeviceIntegrated(danteDeviceDriver);
            AssignRoutingDeviceToDriver(danteDeviceDriver);
        }

        private void OnRegisteredDevice(object sender, RoutingDeviceEventArgs args)
        {
            AssignDriversToRoutingDevice(args.RoutingDevice);
        }

        private void OnDeregisteredDevice(object sender, RoutingDeviceEventArgs args)
        {
            UnassignRoutingDevice(args.RoutingDevice);
        }
    }
}
