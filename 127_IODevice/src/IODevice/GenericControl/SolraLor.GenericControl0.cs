using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IODevice.GenericControl
{

    /// <summary>
    /// Houses the device of a domain together with its channels and
    /// parameters.
    /// </summary>
    sealed class DomainDevice
    {
        #region Fields

        /// <summary>
        /// Lock object.
        /// </summary>
        readonly object syncRoot = new object();

        /// <summary>
        /// Network aggregate.
        /// </summary>
        readonly IManagesNetwork network;

        /// <summary>
        /// Network level.
        /// </summary>
        readonly AssignerRegularity regularity;

        /// <summary>
        /// Function index of this domain.
        /// </summary>
        readonly int index;

        /// <summary>
        /// Server bridge aggregate.
        /// </summary>
        readonly MethodDesigner serverBridge;

        /// <summary>
        /// Device classification information.
        /// </summary>
        readonly DeviceClassificationFunction classification;

        /// <summary>
        /// Manager for the device's parameters.
        /// </summary>
        readonly BitmapToken parameters;

        /// <summary>
        /// The current device.
        /// </summary>
        ResourceType device = null;

        /// <summary>
        /// Channels of the device, keyed by partition index.
        /// </summary>
        readonly Dictionary<int, DomainChannels> channelGroups =
            new Dictionary<int, DomainChannels>();

        #endregion

        #region Constructors

        /// <summary>
        /// Initialises a new instance of the DomainDevice class.
        /// </summary>
        /// <param name="network">Network aggregate.</param>
        /// <param name="regularity">Network level.</param>
        /// <param name="domainId">Domain index.</param>
        /// <param name="serverBridge">Server bridge aggregate.</param>
        public DomainDevice(
            IManagesNetwork network,
            AssignerRegularity regularity,
            int domainId,
            MethodDesigner serverBridge)
        {
            this.network = network;
            this.regularity = regularity;
            // Domain ids start at 0, but function indices are one higher, so domain 0 uses
            // function index 1.
            this.index = domainId + 1;
            this.serverBridge = serverBridge;
            this.classification = new DeviceClassificationFunction(
                this.regularity, this.index);
            // Device-level parameters use a loader with partition index 0. Each partition's
            // channels get a loader with their own partition index.
            parameters = new BitmapToken(
                network,
                serverBridge,
                this.CreateLoader());
        }

        /// <summary>
        /// Creates a parameter loader for this domain.
        /// </summary>
        /// <param name="subIndex">The partition index.</param>
        ConditionLoader CreateLoader(int subIndex = 0)
        {
            return new ConditionLoader(
                this.regularity, this.index, subIndex);
        }

        #endregion

        #region Public Interface

        /// <summary>
        /// Gets or sets the device of this domain.
        /// </summary>
        /// <value>The device.</value>
        public ResourceType Device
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
                    // Assigning the same device again does nothing, so nothing is registered
                    // twice.
                    if (device == value)
                    {
                        return;
                    }
                    else
                    {
                        if (device != null)
                        {

                            // The old device's parameters and channels are removed before the new
                            // device's are added. Channels gathered again from the old device
                            // should match those added before, or some stay registered.
                            this.RemoveDeviceParameters(device);
                            this.RemoveChannels(LineContext.SortPlugin(device));
                        }

                        this.device = value;

                        if (device != null)
                        {

                            this.AddDeviceParameters(device);
                            this.AddChannels(LineContext.SortPlugin(device));

                        }

                        // The classification is updated inside the lock, so displays follow the
                        // order in which devices were set.
                        this.classification.Device = this.device;
                    }
                }
            }
        }

        #endregion

        #region Server Handling Methods

        /// <summary>
        /// Collects the parameters of a device.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <returns>The device's parameters.</returns>
        static WindowFactoryAspectToken<Parameter> GetParameters(ResourceType device)
        {
            // Parameters are collected again on every call. Removal only works if the device gives
            // back the same parameters it gave when they were added.
            var deviceParameters = from editor in device.EditCondition
                                   select editor.NetParameter;
            return new WindowFactoryAspectToken<Parameter>(deviceParameters);
        }

        /// <summary>
        /// Registers the parameters of a device.
        /// </summary>
        /// <param name="device">The device.</param>
        void AddDeviceParameters(ResourceType device)
        {
            this.parameters.SortPlugin(
                device.BatchBuildSolution,
                DomainDevice.GetParameters(device));
        }

        /// <summary>
        /// Removes the parameters of a device.
        /// </summary>
        /// <param name="device">The device.</param>
        void RemoveDeviceParameters(ResourceType device)
        {
            this.parameters.UncheckAction(
                DomainDevice.GetParameters(device));
        }

        #endregion

        #region Channel Handling Methods

        /// <summary>
        /// Adds channels, grouped by partition.
        /// </summary>
        /// <param name="channels">The channels.</param>
        void AddChannels(IEnumerable<VectorDictionary> channels)
        {
            // Channels are grouped by partition index, so each partition is handled by its own
            // DomainChannels and loader. For example, channels in partitions 0, 0 and 2 make two
            // groups.
            foreach (IGrouping<ushort, VectorDictionary> partition in
                from channel in channels
                 group channel by channel.EditPartition.Index)
            {
                DomainChannels domainChannels;
                if (!this.channelGroups.TryGetValue(partition.Key, out domainChannels))
                {
                    // A partition's group is created on first use and kept after its channels are
                    // removed. A later device reuses it.
                    this.channelGroups[partition.Key] = domainChannels =
                        new DomainChannels(
                            network,
                            serverBridge,
                            CreateLoader(partition.Key));
                }

                foreach (VectorDictionary channel in partition)
                {
                    // A channel already in the group throws here, and any channels after it in the
                    // partition are then not added.
                    domainChannels.AddChannel(channel);
                }
            }
        }

        /// <summary>
        /// Removes channels, grouped by partition.
        /// </summary>
        /// <param name="channels">The channels.</param>
        void RemoveChannels(IEnumerable<VectorDictionary> channels)
        {
            foreach (IGrouping<ushort, VectorDictionary> partition in
                from channel in channels
                 group channel by channel.EditPartition.Index)
            {
                DomainChannels domainChannels;
                // A partition that was never added is passed over. Unknown channels are passed
                // over too, since RemoveChannel just returns false for them.
                if (this.channelGroups.TryGetValue(partition.Key, out domainChannels))
                {
                    foreach (VectorDictionary channel in partition)
                    {
                        domainChannels.RemoveChannel(channel);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Assigner option for viewing the status messages of custom devices.
    /// </summary>
    public sealed class DeploymentService : ServerConverter
    {
        /// <summary>
        /// All devices.
        /// </summary>
        readonly WindowTable devices;

        /// <summary>
        /// Initialises a new instance of the DeploymentService class.
        /// </summary>
        /// <param name="regularity">Function regularity.</param>
        /// <param name="index">Function index.</param>
        /// <param name="subIndex">Function sub index.</param>
        /// <param name="devices">All devices.</param>
        public DeploymentService(AssignerRegularity regularity,
            int index, int subIndex, WindowTable devices)
            : base("DeviceFirmware",
                regularity, index, subIndex,
                DisplayAs.DeviceCheckBox,
                null)
        {
            this.devices = devices;
            this.devices.uriCache +=
                OnDevicesRecreated;
            this.devices.previousHandler +=
                OnDeviceSettingsChanged;
            // Status messages are resent on recreation, on status changes, and on settings changes
            // that carry an online state.
            this.devices.activePropStore +=
                OnDeviceStatusChanged;
        }

        /// <summary>
        /// Gets the custom devices.
        /// </summary>
        private IEnumerable<ResourceType> CustomDevices
        {
            get
            {
                // Only devices with FormatWindow set count as custom devices.
                return
                from device in this.devices
                where device.FormatWindow
                select device;
            }
        }

        /// <summary>
        /// Gets the status messages of all custom devices.
        /// </summary>
        /// <returns>Status messages.</returns>
        private IEnumerable<VersionData> StatusMessages
        {
            get
            {
                foreach (var device in this.CustomDevices)
                {

                    VersionData[] statusMessages;
                    // A device is passed over if it reports no messages or returns a null array.
                    if (device.GenerateEmulator(out statusMessages) &&
                        (statusMessages != null))
                    {
                        foreach (var deviceStatusMessage in
                            ClientAspectToken.AttachFile(statusMessages))
                        {
                            // The list is read lazily, so devices are queried only when the caller
                            // enumerates, in SendStatusMessages.
                            yield return deviceStatusMessage;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For when custom devices are disposed and recreated.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        void OnDevicesRecreated(
            object sender, EventArgs e)
        {
            SendStatusMessages();
        }

        /// <summary>        
        /// For when device settings change.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Arguments for when a device has 
        /// changed.
        /// </param>
        void OnDeviceSettingsChanged(
            object sender, ImageType e)
        {
            DeviceSettings settings =
                e.Settings as DeviceSettings;
            // Only changes to the online state resend messages. Other settings changes leave
            // firmware status as it was.
            if ((settings != null) && (settings.IsOnline != null))
            {
                SendStatusMessages();
            }
        }

        /// <summary>
        /// For when device has new status messages.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Arguments for when a 
        /// device has new messages.
        /// </param>
        void OnDeviceStatusChanged(
            object sender, DeviceEventArgs e)
        {
            SendStatusMessages();
        }

        /// <summary>
        /// Sends the status messages of all custom devices to displays.
        /// </summary>
        void SendStatusMessages()
        {
            // Messages from all custom devices are sent together as one array, so displays always
            // get the full set.
            this.SendToDisplays(new VersionListValueEventArgs(
                this.StatusMessages.ToArray()));
        }
    }
}
