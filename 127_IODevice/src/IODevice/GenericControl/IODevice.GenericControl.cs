/*
 * Links a device driver's parameters and channels to parameter range controllers, and keeps
 * display functions showing the current driver. DeviceControlConnector is the hub: setting its
 * DeviceDriver disconnects the previous driver's parameters and channels, connects the new
 * driver's, then hands the driver to every component built from the resource factories. Channels
 * are grouped by their number, and each number gets its own ChannelParameterConnector, which
 * remembers the parameters it connected per channel so the same collection can be disconnected
 * later. Both connectors serialise their work on private lock objects. IntListFunction and
 * DeviceClassificationFunction only push values to displays and ignore input.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.StatusBarLib;
using PRIRORA.SeverityLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    class IntListFunction : AssignerFunction
    {
        /// <summary>
        /// Single static empty-list value shared by every instance as the initial display value.
        /// </summary>
        private static readonly IntListValueEventArgs emptyValue = new IntListValueEventArgs(s: new List<int>());

        public IntListFunction(AssignerRegularity regularity) : base(options: CreateFunctionId(regularity),
            displayAs: DisplayAs.EnumOption, displayValue: emptyValue, inputValidity: InputValidity.Input,
            outputValidity: OutputValidity.Output, displayUnits: DisplayUnits.Unit, ledColor: LedColourType.Green,
            stickyOutput: true)
        {
        }

        /// <summary>
        /// The given regularity is used only as the domain name text; the id itself always carries
        /// Optional regularity and zero class and member numbers.
        /// </summary>
        private static FunctionId CreateFunctionId(AssignerRegularity regularity)
            => new FunctionId(domainName: regularity.ToString(), assignerRegularity: AssignerRegularity.Optional, classNumber: 0, memberNumber: 0);

        /// <summary>
        /// ToList materialises the sequence once, so the sent event holds a snapshot rather than a
        /// lazy query over the caller's source.
        /// </summary>
        public void SendValues(IEnumerable<int> values) =>
            SendToDisplays(e: new IntListValueEventArgs(s: values.ToList()));

        /// <summary>
        /// Input is ignored; this function only outputs values to displays.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }

    sealed class ChannelParameterConnector
    {
        private readonly ParameterRangeController rangeController;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Keyed by channel so that removal disconnects exactly the collection that was connected,
        /// not a fresh extraction.
        /// </summary>
        private readonly Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>> channelParameters = new Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>>();

        public ChannelParameterConnector(NetManager netManager, Profiler profiler,
            FunctionIdFactory functionIdFactory) => rangeController = new ParameterRangeController(netManager, profiler, functionIdFactory);

        public void AddChannel(DeviceIO channel)
        {
            // Extraction runs before taking the lock, keeping the locked section to the dictionary
            // update and connection.
            ReadOnlyDistinctCollection<Parameter> parameters = channel.ExtractNetParameters();
            lock (syncRoot)
            {
                // Adding the same channel twice throws, so its parameters are never connected
                // twice through this connector.
                if (channelParameters.ContainsKey(channel))
                    throw new ArgumentException("Channel has previously been added already.", "channel");
                channelParameters[channel] = parameters;
                rangeController.ConnectParameters(channel.ParameterisedNetDomain,parameters);
            }
        }


        /// <summary>
        /// Returns false and disconnects nothing for a channel that was never added; otherwise
        /// disconnects the stored parameters, forgets the channel and returns true.
        /// </summary>
        public bool RemoveChannel(DeviceIO channel)
        {
            ReadOnlyDistinctCollection<Parameter> parameters;

            lock (syncRoot)
            {
                if (!channelParameters.TryGetValue(channel,out parameters)) return false;

                rangeController.DisconnectParameters(parameters);

                channelParameters.Remove(channel);
            }
            
            return true;
        }
    }

    class DeviceClassificationFunction : AssignerFunction, IDeviceControlComponent
    {
        private DeviceDriverBase deviceDriver;

        public DeviceClassificationFunction(AssignerRegularity regularity, int classNumber) :
            base(options: new FunctionId(domainName: "DeviceClassification", assignerRegularity: regularity, classNumber: classNumber, memberNumber: 0),
                displayAs: DisplayAs.ScrollingText, displayValue: new ClassificationsValueEventArgs(),
                inputValidity: InputValidity.Input, outputValidity: OutputValidity.Output, displayUnits: DisplayUnits.Unit,
                ledColor: LedColourType.Green, stickyOutput: true)
        {
        }

        public DeviceDriverBase DeviceDriver
        {
            get
            {
                return deviceDriver;
            }
            set
            {
                // Re-assigning the same driver does nothing, so displays are not resent an
                // identical value.
                if (ReferenceEquals(deviceDriver, value)) return;
                deviceDriver = value;
                // A driver yields a one-element list holding its classification; null yields an
                // empty classification value.
                SendToDisplays(e:
                    deviceDriver != null
                        ? new ClassificationsValueEventArgs(new[] { deviceDriver.Classification })
                        : new ClassificationsValueEventArgs());
            }
        }

        protected override void Input(ValueEventArgs e)
        {
        }

        /// <summary>
        /// Exported through MEF so a composition container can find this builder as an
        /// IBuildsDeviceControlComponent.
        /// </summary>
        [Export(typeof(IBuildsDeviceControlComponent))]
        class Builder : IBuildsDeviceControlComponent
        {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(AssignerRegularity regularity, int classNumber)
            {
                return new DeviceClassificationFunction(regularity, classNumber);
            }
        }
    }

    sealed class DeviceControlConnector
    {
        private readonly IDeviceControlComponent[] components;
        private readonly DeviceControlResources resources;
        private readonly AssignerRegularity regularity;
        private readonly int classNumber;
        private readonly ParameterRangeController driverParameterController;
        private readonly object syncRoot = new object();
        private DeviceDriverBase deviceDriver;
        private readonly Dictionary<int, ChannelParameterConnector> channelConnectors = new Dictionary<int, ChannelParameterConnector>();

        public DeviceControlConnector(DeviceControlResources resources, AssignerRegularity regularity, int classIndex)
        {
            this.resources = resources;
            this.regularity = regularity;
            // The class index is zero-based and the class number one-based, e.g. index 0 becomes
            // class 1 for all builders and function id factories.
            classNumber = classIndex + 1;
            // One component per factory, built once here; later driver changes only reassign their
            // DeviceDriver.
            components = resources.FunctionFactories.Select(BuildComponent).ToArray();
            // Driver-level parameters use member number 0, while channel connectors use the
            // channel's own number.
            driverParameterController = new ParameterRangeController(netManager: resources.NetManager, profiler: resources.ParameterControlProfiler,
                functionIdFactory: CreateFunctionIdFactory(number:0));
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
                lock (syncRoot)
                {
                    // Assigning the current driver returns early, skipping both reconnection and
                    // the component update.
                    if (ReferenceEquals(deviceDriver, value)) return;

                    // The old driver is disconnected while its reference is still held, before it
                    // is replaced by the new value.
                    if (!ReferenceEquals(deviceDriver, null))
                    {
                        DisconnectDriverParameters(driver: deviceDriver);
                        DisconnectChannels(channels: deviceDriver.SelectAllIO());
                    }

                    deviceDriver = value;

                    if (deviceDriver != null)
                    {
                        ConnectDriverParameters(driver: deviceDriver);
                        ConnectChannels(channels: deviceDriver.SelectAllIO());
                    }

                    // Runs for a null driver too, so components are cleared along with the
                    // connections.
                    UpdateComponents();
                }
            }
        }

        private FunctionIdFactory CreateFunctionIdFactory(int number = 0) =>
            new FunctionIdFactory(regularity, classNumber, number);

        private void UpdateComponents()
        {
            foreach (var ioComponent in components)
                ioComponent.DeviceDriver = deviceDriver;
        }

        private void ConnectDriverParameters(DeviceDriverBase driver)
        {
            driverParameterController.ConnectParameters(netDomain: driver.NetHost,parameters: driver.SelectNetParameters());
        }



        private void DisconnectDriverParameters(DeviceDriverBase driver)
        {
            driverParameterController.DisconnectParameters(parameters: driver.SelectNetParameters());
        }

        private void ConnectChannels(IEnumerable<DeviceIO> channels)
        {
            // A connector is created lazily the first time a channel number appears and is kept in
            // the dictionary afterwards, so a later driver with a channel of the same number
            // reuses it; e.g. channel 3 gets a factory built with number 3.
            foreach (IGrouping<ushort,DeviceIO> group in channels.GroupBy(keySelector: GetConnectKey))
            {
                ChannelParameterConnector connector;

                if (!channelConnectors.TryGetValue(group.Key,out connector))
                    channelConnectors[group.Key] = connector =
                        new ChannelParameterConnector(resources.NetManager, resources.ParameterControlProfiler,
                            CreateFunctionIdFactory(number:group.Key));

                // Two channels that are the same DeviceIO in one group make AddChannel throw an
                // ArgumentException.
                foreach (DeviceIO deviceIo in group) connector.AddChannel(deviceIo);
            }
        }

        private void DisconnectChannels(IEnumerable<DeviceIO> channels)
        {
            
            foreach (IGrouping<ushort, DeviceIO> group in channels.GroupBy(keySelector: GetDisconnectKey))
            {
                ChannelParameterConnector connector;

                // Numbers without a connector are skipped, and the result of RemoveChannel is not
                // checked, so unknown channels are passed over silently.
                if (!channelConnectors.TryGetValue(group.Key, out connector)) continue;

                foreach (DeviceIO channel in group) connector.RemoveChannel(channel: channel);
            }
        }

        private IDeviceControlComponent BuildComponent(IBuildsDeviceControlComponent builder) =>
            builder.Build(regularity, classNumber);

        /// <summary>
        /// Connect and disconnect group by the same key, so a channel is removed from the connector
        /// it was added to.
        /// </summary>
        private static ushort GetConnectKey(DeviceIO channel) => channel.Number;
        private static ushort GetDisconnectKey(DeviceIO channel) => channel.Number;
    }

    static class DeviceDriverExtensions
    {
        /// <summary>
        /// Maps each driver parameter to its NetParameter; each call builds a new collection, and
        /// it is used both when connecting and when disconnecting driver parameters.
        /// </summary>
        public static ReadOnlyDistinctCollection<Parameter> SelectNetParameters(this DeviceDriverBase driver) => new ReadOnlyDistinctCollection<Parameter>(
            dpars: driver.Parameters.Select(selector: GetNetParameter));

        private static Parameter GetNetParameter(DeviceParameter parameter) => parameter.NetParameter;
    }



    
    abstract class RegistryInvokerBuilderType : IBuildsDeviceControlComponent
    {
        protected RegistryInvokerBuilderType()
        {
        }

        /// <summary>
        /// Build throws NotSupportedException for any arguments.
        /// </summary>
        public IDeviceControlComponent Build(AssignerRegularity regularity, int regular)
        {
            throw new NotSupportedException();
        }
    }



}
