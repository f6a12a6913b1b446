/*
 * Links one device driver to assigner functions and to parameter range control. ManagementHandler
 * holds one driver slot. When its DeviceDriver changes, it disconnects the old driver's net
 * parameters and IO, then connects the new driver's. It then pushes the driver to every component
 * built from resources.FunctionFactories. IO channels are grouped by their Number, and each group
 * goes to a ConditionHandler, which records each channel's extracted net parameters and connects
 * them to its own ParameterRangeController. DeviceClassificationFunction is one such component: it
 * is exported through MEF and sends the driver's classification to the displays, while
 * DeviceListFunction sends integer lists as a table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Assigner function that only shows lists of integers in table form; its id is built from the
    /// regularity name, and input values are ignored.
    /// </summary>
    internal class DeviceListFunction : AssignerFunction
    {
        #region Static Properties
        /// <summary>
        /// Shared starting value, an empty list, handed to the base constructor; being static,
        /// every DeviceListFunction instance starts from the same object.
        /// </summary>
        private static readonly IntListValueEventArgs ActiveFunctionEvent = new IntListValueEventArgs(new List<int>());

        #endregion Static Properties

        #region Constructors

        public DeviceListFunction(AssignerRegularity regularity)
            : base(CreateFunctionId(regularity),
                DisplayAs.Table, ActiveFunctionEvent,
                InputValidity.InputsOptional, OutputValidity.SingleOutput,
                DisplayUnits.Counting, LedColourType.RedGreenAmber, true) { }

        #endregion Constructors

        #region Private Static Methods

        private static FunctionId CreateFunctionId(AssignerRegularity regularity)
        {
            // The regularity's text becomes the function name, while the id always uses
            // AssignerRegularity.Set with zero number and sub-number, so instances built from the
            // same regularity get the same arguments.
            return new FunctionId(regularity.ToString(), AssignerRegularity.Set, 0, 0);
        }

        #endregion Private Static Methods

        #region Public Methods

        /// <summary>
        /// Send a list of numbers to the displays.
        /// </summary>
        /// <param name="values">The numbers to display.</param>
        public void DisplayValues(IEnumerable<int> values)
        {
            // Copies the sequence into a list first, so a lazy sequence is evaluated once, here,
            // before the values reach SendToDisplays.
            SendToDisplays(new IntListValueEventArgs(values.ToList()));
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Empty override: values arriving on inputs are discarded, and the function only outputs.
        /// </summary>
        protected override void Input(ValueEventArgs e) { }

        #endregion Protected Methods
    }

    /// <summary>
    /// Keeps the net parameters of the IO channels that share one source number, and keeps them
    /// connected to a ParameterRangeController while each channel is registered. All access to the
    /// map goes through syncRoot.
    /// </summary>
    internal sealed class ConditionHandler
    {
        #region Readonly & Static Fields

        private readonly object syncRoot = new object();

        private readonly ParameterRangeController parameterRangeController;
        /// <summary>
        /// Stores the exact collection passed to ConnectParameters, so RemoveChannel disconnects
        /// that same set rather than extracting the parameters again.
        /// </summary>
        private readonly Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>> channelParameters =
            new Dictionary<DeviceIO, ReadOnlyDistinctCollection<Parameter>>();

        #endregion Readonly & Static Fields

        #region Constructors

        /// <summary>
        /// Create a new ConditionHandler instance
        /// </summary>
        /// <param name="netManager">The net manager.</param>
        /// <param name="profiler">The Profiler for the DeviceController.</param>
        /// <param name="functionIdFactory">The factory for the function ids.</param>
        public ConditionHandler(NetManager netManager, Profiler profiler,
            FunctionIdFactory functionIdFactory)
        {
            parameterRangeController = new ParameterRangeController(netManager, profiler, functionIdFactory);
        }

        #endregion Constructors

        #region Public Methods

        public void AddChannel(DeviceIO channel)
        {
            // Parameters are extracted before the lock is taken; for a duplicate channel this work
            // is thrown away when the exception below is raised.
            var parameters = channel.ExtractNetParameters();
            lock (syncRoot)
            {
                // A channel can be registered once; adding it again throws ArgumentException and
                // leaves the first registration and its connection as they were.
                if (channelParameters.ContainsKey(channel))
                    throw new ArgumentException(@"Channel has previously been added already.", nameof(channel));
                // The map is updated before ConnectParameters is called, so if that call throws,
                // the channel stays recorded.
                channelParameters[channel] = parameters;
                parameterRangeController.ConnectParameters(channel.ParameterisedNetDomain,
                    parameters);
            }
        }

        public bool RemoveChannel(DeviceIO channel)
        {
            lock (syncRoot)
            {
                ReadOnlyDistinctCollection<Parameter> parameters;
                // An unknown channel returns false and changes nothing, so a second removal of the
                // same channel has no effect and returns false.
                if (!channelParameters.TryGetValue(channel, out parameters)) return false;
                // Disconnects the collection saved by AddChannel, then drops the entry so the
                // channel can be added again later.
                parameterRangeController.DisconnectParameters(parameters);
                channelParameters.Remove(channel);
            }
            return true;
        }

        #endregion Public Methods
    }

    /// <summary>
    /// Component that mirrors the current device driver's classification on the displays as hidden
    /// text; values on its inputs are ignored.
    /// </summary>
    internal class DeviceClassificationFunction : AssignerFunction, IDeviceControlComponent
    {
        #region Readonly & Static Fields

        /// <summary>
        /// Changed only through DeviceDriver, which compares by reference.
        /// </summary>
        private DeviceDriverBase deviceDriver;

        #endregion Readonly & Static Fields

        #region Constructors

        public DeviceClassificationFunction(AssignerRegularity regularity, int number)
            : base(new FunctionId("DeviceClassification", regularity, number, 0),
                DisplayAs.HiddenText, new ClassificationsValueEventArgs(),
                InputValidity.InputsOptional, OutputValidity.SingleOutput,
                DisplayUnits.Counting, LedColourType.RedGreenAmber, true)
        { }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// Device driver; its classification is sent to the displays only if updated.
        /// </summary>
        public DeviceDriverBase DeviceDriver
        {
            get { return deviceDriver; }
            set
            {
                // Because of the reference comparison, assigning the same driver again sends
                // nothing. Only a different object, or a change to or from null, triggers a
                // display update.
                if (ReferenceEquals(deviceDriver, value)) return;
                deviceDriver = value;
                // Null sends an empty ClassificationsValueEventArgs; otherwise it sends a
                // one-element array holding the driver's Classification.
                SendToDisplays(deviceDriver == null
                    ? new ClassificationsValueEventArgs() :
                    new ClassificationsValueEventArgs(new[] { deviceDriver.Classification }));
            }
        }

        #endregion Public Properties

        #region Protected Methods

        protected override void Input(ValueEventArgs e) { }

        #endregion Protected Methods

        #region Nested Types

        /// <summary>
        /// Exported to MEF under IBuildsDeviceControlComponent. The explicitly implemented Build
        /// creates a new function for each regularity and number it is given.
        /// </summary>
        [Export(typeof(IBuildsDeviceControlComponent))]
        private class Builder : IBuildsDeviceControlComponent
        {
            #region Public Methods

            IDeviceControlComponent IBuildsDeviceControlComponent.Build(
                AssignerRegularity regularity, int number)
            {
                return new DeviceClassificationFunction(regularity, number);
            }

            #endregion Public Methods
        }

        #endregion Nested Types
    }

    /// <summary>
    /// Owns the link between one device driver slot and its components and parameters. The driver's
    /// own parameters go to parameterRangeController, and its IO goes to one ConditionHandler per
    /// IO Number. Every driver change happens under syncRoot.
    /// </summary>
    internal sealed class ManagementHandler
    {
        #region Readonly & Static Fields

        private readonly IDeviceControlComponent[] components;

        private readonly DeviceControlResources resources;

        private readonly object syncRoot = new object();

        private readonly AssignerRegularity regularity;
        private readonly int number;

        /// <summary>
        /// Keyed by IO Number. Entries are created on first use and never removed here, so a
        /// handler whose channels were all removed is reused if that number comes back.
        /// </summary>
        private readonly Dictionary<int, ConditionHandler> conditionHandlers = new Dictionary<int, ConditionHandler>();

        /// <summary>
        /// Built with sub-number 0, unlike the ConditionHandlers, whose factories use the IO Number
        /// as sub-number.
        /// </summary>
        private readonly ParameterRangeController parameterRangeController;

        private DeviceDriverBase deviceDriver;

        #endregion Readonly & Static Fields

        #region Constructors

        /// <summary>
        /// Create a new ManagementHandler instance
        /// </summary>
        /// <param name="resources">The resources for the device control.</param>
        /// <param name="regularity">The regularity of the functions.</param>
        /// <param name="index">The index; the function number is one higher.</param>
        public ManagementHandler(
            DeviceControlResources resources,
            AssignerRegularity regularity, int index)
        {
            this.resources = resources;
            this.regularity = regularity;
            // Example: index 0 gives function number 1, which is passed to every component builder
            // and every FunctionIdFactory made here.
            number = index + 1;

            // Each component is built once, here; the array stays fixed for the handler's lifetime
            // and receives every later driver change.
            components = resources.FunctionFactories
                .Select(BuildComponent).ToArray();

            parameterRangeController = new ParameterRangeController(
                resources.NetManager, resources.ParameterControlProfiler, CreateFunctionIdFactory(0));
        }

        #endregion Constructors

        #region Properties

        public DeviceDriverBase DeviceDriver
        {
            get
            {
                lock (syncRoot)
                    return deviceDriver;
            }
            set
            {
                lock (syncRoot)
                {
                    // The same reference returns early, so components are not notified again.
                    if (ReferenceEquals(deviceDriver, value)) return;

                    // Unregister current device driver if not null
                    if (deviceDriver != null)
                    {
                        // The old driver is torn down before the field changes. Removing all its
                        // IO first lets the new driver re-add shared channels, which AddChannel
                        // would otherwise reject as duplicates.
                        DisconnectDriverParameters(deviceDriver);
                        RemoveIO(deviceDriver.SelectAllIO());
                    }

                    deviceDriver = value;

                    // Register new device driver if not null
                    if (deviceDriver != null)
                    {
                        // Parameters are connected before IO. With a null driver nothing is
                        // connected, but components are still notified.
                        ConnectDriverParameters(deviceDriver);
                        AddIO(deviceDriver.SelectAllIO());
                    }

                    // Send notification of DeviceDriver update
                    NotifyDeviceDriverChanged();
                }
            }
        }

        #endregion Properties

        #region Private Methods

        private FunctionIdFactory CreateFunctionIdFactory(int subNumber = 0)
        {
            return new FunctionIdFactory(regularity, number, subNumber);
        }

        /// <summary>
        /// Notify all IDeviceControlComponents of a change in DeviceDriver.
        /// </summary>
        private void NotifyDeviceDriverChanged()
        {
            // Each component receives the same driver, including null; the loop variable holds a
            // component, not a driver.
            foreach (var driver in components)
                driver.DeviceDriver = deviceDriver;
        }

        private void ConnectDriverParameters(DeviceDriverBase driver)
        {
            parameterRangeController.ConnectParameters(driver.NetHost, driver.GetNetParameters());
        }

        private void DisconnectDriverParameters(DeviceDriverBase driver)
        {
            parameterRangeController.DisconnectParameters(driver.GetNetParameters());
        }

        /// <summary>
        /// Example: channels with Numbers 1, 1 and 2 form two groups. Number 1's handler receives
        /// both of its channels, and number 2 gets a handler whose FunctionIdFactory uses
        /// sub-number 2.
        /// </summary>
        private void AddIO(IEnumerable<DeviceIO> channels)
        {
            // Organize IO by source driver
            var ioSources = channels.GroupBy(data => data.Number);
            // For each source driver
            foreach (var channelGroup in ioSources)
            {
                // Get the handler already created for this source driver, or create one
                ConditionHandler handler;
                // The key is cast to int for the lookup because the dictionary is keyed by int.
                if (!conditionHandlers.TryGetValue((int) channelGroup.Key, out handler))
                {
                    var ioNum = channelGroup.Key;
                    // A new handler gets a FunctionIdFactory with this handler's regularity and
                    // number and the IO Number as sub-number.
                    conditionHandlers[ioNum] = handler =
                        new ConditionHandler(resources.NetManager,
                            resources.ParameterControlProfiler, CreateFunctionIdFactory(ioNum));
                }
                // Add all new IO for this source driver
                foreach (var io in channelGroup)
                    handler.AddChannel(io);
            }
        }

        /// <summary>
        /// Remove IO that has been unassigned from its source driver.
        /// </summary>
        /// <param name="channels">The IO to be removed.</param>
        private void RemoveIO(IEnumerable<DeviceIO> channels)
        {
            // Organize IO by source driver
            var ioSources = channels.GroupBy(data => data.Number);
            // For each source driver
            foreach (var ioGroup in ioSources)
            {
                // Remove all IO from its corresponding ConditionHandler
                ConditionHandler channelInfo;
                // Groups with no handler were never added and are skipped; RemoveChannel's false
                // result for an unknown channel is ignored as well.
                if (!conditionHandlers.TryGetValue((int)ioGroup.Key, out channelInfo)) continue;
                foreach (var io in ioGroup)
                    channelInfo.RemoveChannel(io);
            }
        }

        #endregion Private Methods

        #region Dependency Injection

        private IDeviceControlComponent BuildComponent(IBuildsDeviceControlComponent builder)
        {
            // Every component receives the same regularity and number as this handler.
            return builder.Build(regularity, number);
        }

        #endregion Dependency Injection
    }

    internal static class DeviceDriverExtensions
    {
        #region Static Methods

        /// <summary>
        /// Builds a new distinct read-only collection of each driver parameter's NetParameter on
        /// every call, so connecting and disconnecting each build their own collection.
        /// </summary>
        public static ReadOnlyDistinctCollection<Parameter> GetNetParameters(this DeviceDriverBase driver)
        {
            return new ReadOnlyDistinctCollection<Parameter>(
                driver.Parameters.Select(parameter => parameter.NetParameter));
        }

        #endregion Static Methods
    }

    /// <summary>
    /// Abstract base implementing IBuildsDeviceControlComponent, with a protected parameterless
    /// constructor for derived builders.
    /// </summary>
    internal abstract class DeviceControlComponentBuilderBase : IBuildsDeviceControlComponent
    {
        #region Constructors

        protected DeviceControlComponentBuilderBase() { }

        #endregion Constructors

        #region Public Methods

        public IDeviceControlComponent Build(AssignerRegularity regularity, int regular)
        {
            throw new NotSupportedException();
        }

        #endregion Public Methods
    }
}
