/*
 * Manages one device slot. Its DeviceDriver setter tears down the old driver, connects the new
 * one, and then hands the new driver to every component built at construction. Device-level
 * parameters go through one ParameterRangeController with channel number 0. Channel parameters go
 * through one ChannelParameterController per channel number, created when first needed. Each swap
 * runs entirely under syncRoot.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IODevice.GenericControl
{
    // Loads the parameters based on the IO from one device into the program's underlying parameter controllers.
    internal sealed class DeviceControlLoader
    {
        private readonly object syncRoot = new object();

        private readonly IDeviceControlComponent[] components;
        private readonly DeviceControlResources resources;
        private readonly AssignerRegularity regularity;
        private readonly int deviceNumber;
        private readonly ParameterRangeController deviceParameterController;

        /// <summary>
        /// This is keyed by channel number. Controllers are kept after their driver is removed and
        /// are reused by the next driver with the same channel numbers.
        /// </summary>
        private readonly Dictionary<int, ChannelParameterController> channelControllers =
            new Dictionary<int, ChannelParameterController>();

        private DeviceDriverBase device;

        public DeviceControlLoader(
            DeviceControlResources resources,
            AssignerRegularity regularity,
            int index)
        {
            this.resources = resources;
            this.regularity = regularity;
            // The index is zero-based and the device number is one-based: index 0 gives device 1.
            deviceNumber = index + 1;
            // One component is built for each factory, using the regularity and device number. The
            // array is fixed for the loader's lifetime.
            this.components = resources.FunctionFactories.Select(BuildComponent).ToArray();
            deviceParameterController = new ParameterRangeController(resources.NetManager, resources.ParameterControlProfiler,
                CreateFunctionIdFactory());
        }

        public DeviceDriverBase DeviceDriver
        {
            get
            {
                lock (syncRoot)
                {
                    return device;
                }
            }
            set
            {
                lock (syncRoot)
                {
                    // Setting the same driver again reconnects nothing and leaves the components
                    // untouched.
                    if (device == value)
                    {
                        return;
                    }
                    // The old driver is torn down before the new one is connected.
                    // ChannelParameterController.AddChannel throws on a channel it already holds,
                    // so a new driver that returns the same DeviceIO objects would otherwise fail.
                    if (device != null)
                    {
                        DisconnectDeviceParameters(device);
                        RemoveChannels(device.SelectAllIO());
                    }
                    device = value;
                    if (device != null)
                    {
                        ConnectDeviceParameters(device);
                        AddChannels(device.SelectAllIO());
                    }
                    // This also runs when the new value is null, so every component is told the
                    // device is gone.
                    UpdateComponents();
                }
            }
        }

        /// <summary>
        /// The default of 0 gives the factory used for device-level parameters.
        /// </summary>
        private FunctionIdFactory CreateFunctionIdFactory(int channelNumber = 0)
        {
            return new FunctionIdFactory(regularity, deviceNumber, channelNumber);
        }

        private void UpdateComponents()
        {
            foreach (IDeviceControlComponent t in components)
            {
                t.DeviceDriver = device;
            }
        }

        private void ConnectDeviceParameters(DeviceDriverBase driver)
        {
            deviceParameterController.ConnectParameters(driver.NetHost, driver.SelectNetParameters());
        }

        private void DisconnectDeviceParameters(DeviceDriverBase driver)
        {
            // This disconnects a new collection built by SelectNetParameters, not the instance
            // that was passed to ConnectParameters.
            deviceParameterController.DisconnectParameters(driver.SelectNetParameters());
        }

        private void AddChannels(IEnumerable<DeviceIO> channels)
        {
            // IO entries sharing a number share one controller. For example, an input and an
            // output both numbered 3 on device 2 go to a controller whose factory is built from
            // the regularity, 2 and 3.
            var grouping = channels.GroupBy(channel => channel.Number);
            foreach (IGrouping<ushort, DeviceIO> keyValuePair in grouping)
            {
                ChannelParameterController channelController;
                if (!channelControllers.TryGetValue(keyValuePair.Key, out channelController))
                {
                    ushort number = keyValuePair.Key;
                    channelControllers[number] =
                        channelController = new ChannelParameterController(resources.NetManager, resources.ParameterControlProfiler,
                            CreateFunctionIdFactory(number));
                }
                foreach (DeviceIO deviceIO in keyValuePair)
                {
                    channelController.AddChannel(deviceIO);
                }
            }
        }

        private void RemoveChannels(IEnumerable<DeviceIO> channels)
        {
            var grouping = channels.GroupBy(channel => channel.Number);
            foreach (IGrouping<ushort, DeviceIO> keyValuePair in grouping)
            {
                ChannelParameterController channelController;
                // A channel number with no controller is skipped, and the false result of
                // RemoveChannel is ignored.
                if (!channelControllers.TryGetValue(keyValuePair.Key, out channelController))
                {
                    continue;
                }
                foreach (DeviceIO deviceIO in keyValuePair)
                {
                    channelController.RemoveChannel(deviceIO);
                }
            }
        }

        private IDeviceControlComponent BuildComponent(IBuildsDeviceControlComponent builder)
        {
            return builder.Build(regularity, deviceNumber);
        }
    }
}
