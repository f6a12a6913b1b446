/*
 * Ties one device slot, identified by a regularity and a one-based regular, to whichever device
 * driver is currently assigned. On construction it builds one component from each registered
 * factory, plus a ParameterRangeController for device-level parameters. Assigning Device under the
 * lock disconnects the old driver's parameters and channels, connects the new driver's, and then
 * hands the new driver to every component. Channels are grouped by number, and each number gets
 * its own ChannelParameterConnector whose function ids carry that number.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

using PRIRORA.IODevice.GenericControl;

namespace PRIRORA.IODevice.GenericControl
{
    public sealed class DeviceController
    {
        internal DeviceController(AssignerRegularity regularity, int index)
        {
            PriroraAssert.Assert(index >= 0);

            this.regularity = regularity;
            // The stored regular is one-based: index 0 becomes regular 1, which goes into every
            // function id this controller creates.
            this.regular = index + 1;

            // Only factories registered before this point are used; ToArray fixes the component
            // set for the controller's lifetime.
            this.components = DeviceControlComponentFactoryRegistry.Instance.Factories.Select(this.BuildComponent).ToArray();

            // Device-level ids use number 0, while channel connectors use the channel number.
            this.parameterRangeController = new ParameterRangeController(this.CreateFunctionIdFactory());
        }

        public ParameterController GetParameterControllerForParameter(PRIRORA.SolraLor.Parameters.Parameter parameter)
        {
            lock (this.syncObject)
            {
                return this.parameterRangeController.GetParameterControllerForParameter(parameter);
            }
        }
        public DeviceDriverBase Device
        {
            get
            {
                lock (this.syncObject)
                {
                    return this.device;
                }
            }
            internal set
            {
                lock (this.syncObject)
                {
                    // Reassigning the same driver changes nothing and leaves the components
                    // untouched.
                    if (this.device == value)
                    {
                        return;
                    }

                    // The old driver's parameters and channels are released before the new
                    // driver's are connected.
                    if (this.device != null)
                    {
                        this.DisconnectDeviceParameters(this.device);
                        this.RemoveChannels(this.device.SelectAllIO());
                    }

                    this.device = value;

                    if (this.device != null)
                    {
                        this.ConnectDeviceParameters(this.device);
                        this.AddChannels(this.device.SelectAllIO());
                    }

                    // This also runs when the new value is null, so the components then receive
                    // null.
                    this.UpdateComponents();
                }
            }
        }

        private FunctionIdFactory CreateFunctionIdFactory(int number = 0)
        {
            return new FunctionIdFactory(this.regularity, this.regular, number);
        }
        private void UpdateComponents()
        {
            foreach (var i in this.components)
            {
                i.DeviceDriver = this.device;
            }
        }
        private void ConnectDeviceParameters(DeviceDriverBase driver)
        {
            PriroraAssert.Assert(driver != null);

            this.parameterRangeController.ConnectParameters(driver.NetHost, driver.GetNetParameters());
        }
        private void DisconnectDeviceParameters(DeviceDriverBase driver)
        {
            PriroraAssert.Assert(driver != null);

            this.parameterRangeController.DisconnectParameters(driver.GetNetParameters());
        }

        private void AddChannels(IEnumerable<DeviceIO> channels)
        {
            PriroraAssert.Assert(channels != null);

            // Channels are grouped by Number. For example, two channels both numbered 3 go through
            // one connector created with a FunctionIdFactory for number 3.
            foreach (var pair in channels.GroupBy(io => io.Number))
            {
                // Connectors are created on first use and kept after their channels are removed,
                // so the next device with that number reuses them.
                if (!this.channelConnectors.TryGetValue(pair.Key, out var manager))
                {
                    var add = pair.Key;

                    this.channelConnectors.Add(add, manager = new ChannelParameterConnector(this.CreateFunctionIdFactory(add)));
                }

                foreach (var channel in pair)
                {
                    manager.AddChannel(channel);
                }
            }
        }
        private void RemoveChannels(IEnumerable<DeviceIO> channels)
        {
            PriroraAssert.Assert(channels != null);

            // Numbers without a connector are skipped, and a false result from RemoveChannel for
            // an unknown channel is ignored.
            foreach (var pair in channels.GroupBy(io => io.Number))
            {
                if (this.channelConnectors.TryGetValue(pair.Key, out var manager))
                {
                    foreach (var channel in pair)
                    {
                        manager.RemoveChannel(channel);
                    }
                }
            }
        }

        private IDeviceControlComponent BuildComponent(IBuildsDeviceControlComponent factory)
        {
            return factory.Build(this.regularity, this.regular);
        }

        private readonly object syncObject = new object();
        private readonly IDeviceControlComponent[] components;
        private readonly Dictionary<int, ChannelParameterConnector> channelConnectors = new Dictionary<int, ChannelParameterConnector>();
        private DeviceDriverBase device;
        private readonly AssignerRegularity regularity;
        private readonly int regular;
        private readonly ParameterRangeController parameterRangeController;
    }
}
