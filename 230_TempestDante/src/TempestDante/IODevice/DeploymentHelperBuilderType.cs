/*
 * Links hosted Dante device drivers to registered routing devices by matching the driver name with
 * the routing device's provisional name, working from both directions. When a driver is
 * integrated, it looks up a registered routing device with the driver's name. When a routing
 * device is registered, every hosted driver with that name receives it. When a routing device is
 * deregistered, every driver holding it is cleared. Registry events are subscribed in the
 * constructor, so this part only sees registrations and deregistrations made after it is built.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice;

namespace PRIRORA.TempestDante.IODevice
{    
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DeviceComponentBuilder))]
    sealed class DeploymentHelperBuilderType : DeviceComponentBuilder
    {
        private readonly RoutingDeviceRegistry _registry;
        private readonly DevicesHost _host;


		/// <summary>
		/// Routing devices registered before this point are reached only through
		/// HandleDeviceIntegrated, when a driver with their name is integrated later.
		/// </summary>
		[ImportingConstructor]
		public DeploymentHelperBuilderType(RoutingDeviceRegistry registry, DevicesHost host)
        {
            _registry = registry;
            _host = host;

            registry.RegisteredDevice += HandleDeviceRegistered;
            registry.DeregisteredDevice += HandleDeviceDeregistered;
        }


        private static readonly SeverityTraceSource CorrelationTrace =
            new SeverityTraceSource(@"TempestDante.IODevice.Routing.RoutingDeviceAssigner", true);



        void AssignRoutingDevice(DanteDeviceDriver driver)
        {
            var routingDevice = _registry.GetDeviceByProvisionalName(driver.Name);

            // No match is expected when the driver arrives before its routing device;
            // HandleDeviceRegistered makes the link once the device registers.
            if (null == routingDevice)
            {
                CorrelationTrace.TraceEvent(TraceEventType.Information, 0,
                  "Found no routing device to assign {0} to.", driver);

                return;
            }

            // Any routing device the driver already held is replaced.
            driver.DanteRoutingDeviceHost.RoutingDevice = routingDevice;

            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
              "Assigned existing Dante routing device [{0}] to new driver [{1}].",
              routingDevice, driver);
        }


        void AssignExistingDrivers(RoutingDevice device)
        {
            // The cast assumes every registered RoutingDevice is a SolteRen.Routing.Device;
            // another type throws InvalidCastException.
            var provisionalName = ((SolteRen.Routing.Device)device).Names.ProvisionalName;

            // Several hosted drivers may share one name, and all of them receive the same device.
            var driversWithName =
              GetDriversNamed(provisionalName);

            if (0 == driversWithName.Length)
            {
                CorrelationTrace.TraceEvent(TraceEventType.Information, 0,
                  "Found no existing drivers to assign {0} to.", provisionalName);

                return;
            }


            foreach (var driver in driversWithName)
            {
                driver.DanteRoutingDeviceHost.RoutingDevice = device;

                SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                  "Assigned new Dante routing device [{0}] to existing driver [{1}].",
                  device, driver);
            }
        }


        void UnassignDrivers(RoutingDevice device)
        {
            // The query is lazy and filters HostedDevices by the current assignment, so a driver
            // is cleared only if it holds this exact device.
            foreach (var driverForDevice in GetDriversAssignedTo(device))
            {
                driverForDevice.DanteRoutingDeviceHost.RoutingDevice = null;
            }
        }


        DanteDeviceDriver[] GetDriversNamed(string deviceProvisionalName)
        {
            // Names are compared with ordinal, case-sensitive string equality.
            return _host.HostedDevices
              .OfType<DanteDeviceDriver>()
              .Where(d => d.Name == deviceProvisionalName)
              .ToArray();
        }


        System.Collections.Generic.IEnumerable<DanteDeviceDriver> GetDriversAssignedTo
          (RoutingDevice driverDevice)
        {
            return _host.HostedDevices
              .OfType<DanteDeviceDriver>()
              .Where(driver => driver.DanteRoutingDeviceHost.RoutingDevice == driverDevice);
        }


        protected override void HandleDeviceIntegrated(DanteDeviceDriver danteDeviceDriver)
        {
            // The base handling runs before the lookup, so the driver is integrated before it gets
            // a routing device.
            base.HandleDeviceIntegrated(danteDeviceDriver);

            AssignRoutingDevice(danteDeviceDriver);
        }


        void HandleDeviceRegistered(object sender, RoutingDeviceEventArgs e)
        {
            AssignExistingDrivers(e.RoutingDevice);
        }


        void HandleDeviceDeregistered(object sender, RoutingDeviceEventArgs e)
        {
            UnassignDrivers(e.RoutingDevice);
        }
    }
}
