/*
 * Gives one device index on a port a controller that clears that rack's attention LEDs, and
 * registers it with the global clear-all function. The controller is attached to the router card's
 * AttentionClearAll network parameter. It is attached at Master level when the device settings say
 * the host has Tx, and at Disabled level otherwise. If the device, its router card host or the
 * card is absent, it is detached instead. The attachment is re-evaluated on every collection
 * change and on settings changes for this index.
 */
namespace RouterCard.GenericControl
{
    using System.ComponentModel.Composition;
    using PRIRORA.BulkIO;
    using PRIRORA.BulkIO.GenericControl;
    using PRIRORA.BulkIO.GenericControl.Functions;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.GenericControl;
    using PRIRORA.NetworkTypes;
    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.SolraLor.Permissions;

    /// <summary>
    /// Builds a command to clear attention leds for each rack of each card.
    /// </summary>
    internal sealed class RackAttentionLedsClearer
    {
        private readonly DeviceCollection devices;

        /// <summary>
        /// Position on the port used both to look up the device and to filter settings events.
        /// </summary>
        private readonly int deviceIndex;

        private readonly ParameterController<bool> clearController;

        /// <summary>
        /// Refreshed on each UpdateAttachment call from the device's HostHasTx setting.
        /// </summary>
        private bool hostIsMasterOfManagedDevice;

        #region Constructors and Destructors

        public RackAttentionLedsClearer(MadiPortDriver port, DeviceCollection devices, int deviceIndex)
        {
            AssignerRegularity regularity;
            int firstArgument;
            int secondArgument;
            port.GetAssignerFunctionArguments(out regularity, out firstArgument, out secondArgument);
            this.devices = devices;
            this.deviceIndex = deviceIndex;
            // The name is 1-based, so device index 0 yields "ClearRackAttentionLeds1".
            this.clearController = new ClearAttentionLedsParameterController("ClearRackAttentionLeds" + (deviceIndex + 1), regularity, firstArgument, secondArgument);
            this.devices.CollectionChanged += this.OnCollectionChanged;
            this.devices.SettingsChanged += this.OnSettingsChanged;
            this.UpdateAttachment();
            // Registration happens once here, whatever the later attachment state.
            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(this.clearController.GenericFunction as BoolGenericFunction);
        }

        /// <summary>
        ///     Gets parameter to clear attention leds.
        /// </summary>
        public PRIRORA.SolraLor.Parameters.IControlsParameter<bool> ClearParameter
        {
            get
            {
                return this.clearController;
            }
        }

        #endregion

        #region Properties

        private DeviceDriverBase Device
        {
            get
            {
                // Looked up on every access, so it reflects the collection's current contents.
                return this.devices.GetDevice(this.deviceIndex);
            }
        }

        /// <summary>
        ///     True if the host is the master of its managed device.
        /// </summary>
        private bool HostIsMasterOfManagedDevice
        {
            get
            {
                return this.hostIsMasterOfManagedDevice;
            }
            set
            {
                this.hostIsMasterOfManagedDevice = value;
            }
        }

        #endregion

        /// <summary>
        ///     Register this parameter controller with all the cards hosted by a 041.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void OnCollectionChanged(object sender, System.EventArgs e)
        {
            this.UpdateAttachment();
        }

        private void OnSettingsChanged(object sender, SettingsEventArgs e)
        {
            // Settings events for other device indexes are ignored.
            if (e.DeviceIndex != this.deviceIndex)
            {
                // Not a device we're interested in.
                return;
            }

            // Only settings of type DeviceSettings trigger an update.
            var settings = e.Settings as PRIRORA.NetworkTypes.IODevice.DeviceSettings;
            if (settings != null)
            {
                // Update for changed settings.
                this.UpdateAttachment();
            }
        }

        private void UpdateAttachment()
        {
            // Connect with master control only when this host is the master (i.e. transmitting).
            var device = this.Device;
            if (device != null)
            {
                var host = device as PRIRORA.RouterCard.IHostsRouterCard;
                if (host != null)
                {
                    var card = host.RouterCard;
                    if (card != null)
                    {
                        var settings = device.Settings;
                        // A null HostHasTx counts as false, giving Disabled control.
                        this.HostIsMasterOfManagedDevice = settings.HostHasTx.HasValue && settings.HostHasTx.Value;
                        // When not master, the controller stays attached at Disabled level rather
                        // than being detached, and the return skips the detach path.
                        card.AttentionClearAll.NetParameter.Attach(this.ClearParameter, this.HostIsMasterOfManagedDevice ? ControlLevel.Master : ControlLevel.Disabled);
                        return;
                    }
                }
            }

            // Reached when the device, its router card host or the card is missing; an unattached
            // controller is left as is.
            var parameter = this.ClearParameter.Parameter;
            if (parameter != null)
            {
                parameter.Detach(this.ClearParameter);
            }
        }

        [Export(typeof(IControlsIndexedDevice))]
        private class IndexedDeviceProcessor : IControlsIndexedDevice
        {
            #region Public Methods and Operators

            void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver port, DeviceCollection devices, int deviceIndex)
            {
                // One clearer is created for each device index processed, kept reachable through
                // its collection event subscriptions.
                new RackAttentionLedsClearer(port, devices, deviceIndex);
            }

            #endregion
        }
    }
}
