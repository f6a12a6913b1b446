/*
 * Ties one numbered device slot to the Assigner. On construction it builds one component from each
 * factory in the resources, plus a parameter controller for driver-level parameters. Setting
 * DeviceDriver under a lock first disconnects the old driver's parameters and removes its IO
 * channels. It then connects the new driver's parameters, adds its channels, and finally hands the
 * new driver to every component. Channels are grouped by their Number, and each group gets its own
 * ChannelConnectionController, whose function ID factory carries that channel number.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Activated by driver changes. Coordinates the added <see cref="IDeviceControlComponent"/>s
    /// with the Assigner and <see cref="DeviceIO"/>s of a given number.
    /// </summary>
    internal sealed class DeviceControlCoordinator
    {
        private readonly IDeviceControlComponent[] components;
        private readonly DeviceControlResources resources;
        private readonly AssignerRegularity regularity;
        private readonly int number;
        private readonly ParameterRangeController driverParameterController;
        private PRIRORA.IODevice.DeviceDriverBase deviceDriver;

        private readonly object syncRoot = new object();

        /// <summary>
        /// Keyed by channel number; controllers are created lazily in AddChannels and are kept in
        /// the map after their channels are removed.
        /// </summary>
        private readonly Dictionary<int, ChannelConnectionController>
            channelControllers = new Dictionary<int, ChannelConnectionController>();

        public DeviceControlCoordinator(DeviceControlResources resources, AssignerRegularity regularity,
            int index)
        {
            this.resources = resources;
            this.regularity = regularity;
            // The slot number is one-based: index 0 gives number 1, and that number goes into
            // every function ID built here.
            number = index + 1;
            this.components = resources.FunctionFactories.Select(BuildComponent).ToArray();
            driverParameterController = new ParameterRangeController(resources.NetManager,
                resources.ParameterControlProfiler, CreateFunctionIdFactory());
        }

        public DeviceDriverBase DeviceDriver
        {
            get
            {
                lock (syncRoot)
                {
                    return deviceDriver;
                }
            }
            set
            {
                // The driver handed over must not be busy; null clears the slot.
                Debug.Assert(value == null || !value.IsBusy);

                lock (syncRoot)
                {
                    // For the same driver, nothing is disconnected, reconnected or pushed to the
                    // components.
                    if (deviceDriver == value) return;

                    if (deviceDriver != null)
                    {
                        // Old connections are torn down before the field changes, so both calls
                        // work on the outgoing driver's parameters and IO.
                        DisconnectDriverParameters(deviceDriver);
                        RemoveChannels(deviceDriver.SelectAllIO());
                    }

                    deviceDriver = value;

                    if (deviceDriver != null)
                    {
                        ConnectDriverParameters(deviceDriver);
                        AddChannels(deviceDriver.SelectAllIO());
                    }

                    // Runs even when the new value is null, so the components learn that the slot
                    // is empty.
                    UpdateComponents();
                }
            }
        }

        /// <summary>
        /// Channel number 0 is the default and is used for driver-level parameters; channel
        /// controllers pass their own number.
        /// </summary>
        private FunctionIdFactory CreateFunctionIdFactory(int channelNumber = 0)
        {
            return new FunctionIdFactory(regularity, number, channelNumber);
        }

        private void UpdateComponents()
        {
            foreach (var v in components) v.DeviceDriver = deviceDriver;
        }

        private void ConnectDriverParameters(DeviceDriverBase driver)
        {
            Debug.Assert(driver != null);
            driverParameterController.ConnectParameters(driver.NetHost, driver.SelectNetParameters());
        }

        private void DisconnectDriverParameters(DeviceDriverBase driver)
        {
            Debug.Assert(driver != null);
            driverParameterController.DisconnectParameters(driver.SelectNetParameters());
        }

        private void AddChannels(IEnumerable<DeviceIO> channels)
        {
            Debug.Assert(channels != null);
            // Example: IO numbered 1, 1 and 2 forms two groups, so two controllers are used,
            // created if missing, and the first one receives both channels.
            foreach (var d in channels.GroupBy(a => a.Number))
            {
                if (!channelControllers.TryGetValue(d.Key, out var e))
                {
                    var w = d.Key;
                    channelControllers[w] = e = new ChannelConnectionController(resources.NetManager,
                        resources.ParameterControlProfiler, CreateFunctionIdFactory(w));
                }
                foreach (var v in d) e.AddChannel(v);
            }
        }

        private void RemoveChannels(IEnumerable<DeviceIO> channels)
        {
            Debug.Assert(channels != null);
            foreach (var d in channels.GroupBy(a => a.Number))
            {
                // Groups with no controller are skipped; RemoveChannel returns false for channels
                // that were never added, and that result is not used here.
                if (channelControllers.TryGetValue(d.Key, out var e))
                {
                    foreach (var v in d) e.RemoveChannel(v);
                }
            }
        }

        private IDeviceControlComponent BuildComponent(IBuildsDeviceControlComponent factory)
        {
            Debug.Assert(factory != null);
            return factory.Build(regularity, number);
        }
    }
}
