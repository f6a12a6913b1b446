/*
 * Keeps one DeviceController per hosting index for the devices of a host. The constructor
 * registers two per-console host functions, subscribes to integration and removal events, and then
 * connects devices already in the collection. Connecting reuses or creates the controller at the
 * device's IndexOnHost and assigns the device. Disconnecting only clears the controller's device
 * and keeps the controller in the map, so a later device at the same index gets the same
 * controller. Map access happens under a lock on _controllers, while the virtual connect and
 * disconnect hooks run outside it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    public class DevicesMonitor
    {
        private readonly AssignerRegularity _deviceRegularity;
        private readonly Dictionary<int, DeviceController> _controllers = new Dictionary<int, DeviceController>();
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource(nameof(DevicesMonitor));

        public DevicesMonitor(IHostsDevices devicesHost, AssignerRegularity deviceRegularity)
        {
            PriroraAssert.Assert(devicesHost != null);
            PriroraAssert.Assert(deviceRegularity != AssignerRegularity.NotSet);

            _deviceRegularity = deviceRegularity;

            RegisterHostFunctions(devicesHost);

            var collection = devicesHost.HostedDevices;
            // Handlers are attached before existing devices are enumerated; if one index is
            // connected twice, ConnectDevice reuses its controller and reassigns the device.
            collection.HostedDeviceIntegrated += Collection_DeviceIntegrated;
            collection.RemovedDevice += Collection_DeviceRemoved;

            foreach (var device in collection)
            {
                ConnectDevice(device);
            }
        }

        /// <summary>
        /// Returns a copy, so callers can enumerate it without holding the lock; it includes
        /// indices whose controller currently has no device.
        /// </summary>
        public HashSet<int> ControlledIndices
        {
            get
            {
                lock (_controllers)
                {
                    return new HashSet<int>(_controllers.Keys);
                }
            }
        }

        /// <summary>
        /// Returns null for an index never connected; a controller whose device was removed is
        /// still returned, with its Device cleared.
        /// </summary>
        public DeviceController GetDeviceControllerForHostingIndex(int hostingIndex)
        {
            DeviceController result = null;

            lock (_controllers)
            {
                if (_controllers.ContainsKey(hostingIndex))
                {
                    result = _controllers[hostingIndex];
                }
            }

            return result;
        }

        private static void RegisterHostFunctions(IHostsDevices device)
        {
            PriroraAssert.Assert(device != null);

            //add the SupportedDeviceClassifications function, so we can tell others what kinds of hardware we can host
            new SupportedDeviceClassificationsAssignerFunction(AssignerRegularity.PerConsole, 0, 0, device);

            // Both host functions use per-console regularity with regular 0 and index 0; the
            // instances are not kept by this class.
            new DeviceFirmwareAssignerFunction(AssignerRegularity.PerConsole, 0, 0, device.HostedDevices);
        }

        private void ConnectDevice(DeviceDriverBase device)
        {
            PriroraAssert.Assert(device != null);

            // IndexOnHost is a ushort and widens implicitly to the int dictionary key.
            ushort index = device.IndexOnHost;

            lock (_controllers)
            {
                if (!_controllers.TryGetValue(index, out var controller))
                {
                    controller = CreateController(index);
                }

                // The device is assigned even to a reused controller, replacing whatever device it
                // held.
                controller.Device = device;

                _controllers[index] = controller;
            }

            HandleControllerConnected(device);
        }

        private void DisconnectDevice(DeviceDriverBase device)
        {
            PriroraAssert.Assert(device != null);

            var index = device.IndexOnHost;
            lock (_controllers)
            {
                // An unknown index is only logged; the disconnect hook is not called for it.
                if (!_controllers.TryGetValue(index, out var controller))
                {
                    TraceSource.TraceEvent(TraceEventType.Error,
                        0, "Attempted to disconnect unknown device {0}",
                        device);
                    return;
                }

                // The controller stays in _controllers, so ControlledIndices still lists this
                // index.
                controller.Device = null;
            }

            HandleControllerDisconnected(device);
        }

        private DeviceController CreateController(ushort index) => new DeviceController(_deviceRegularity, index);

        /// <summary>
        /// The base hooks only assert a non-null driver; subclasses override them to react after
        /// the map is updated.
        /// </summary>
        protected virtual void HandleControllerConnected(DeviceDriverBase deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);
        }

        protected virtual void HandleControllerDisconnected(DeviceDriverBase deviceDriver)
        {
            PriroraAssert.Assert(deviceDriver != null);
        }

        private void Collection_DeviceIntegrated(object sender, DeviceEventArgs e)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0,
                $@"{e.DeviceDriver.Classification} integrated");
            ConnectDevice(e.DeviceDriver);
        }

        private void Collection_DeviceRemoved(object sender, DeviceEventArgs e)
        {
            TraceSource.TraceEvent(TraceEventType.Information, 0,
                $@"{e.DeviceDriver.Classification} removed");
            DisconnectDevice(e.DeviceDriver);
        }
    }
}
