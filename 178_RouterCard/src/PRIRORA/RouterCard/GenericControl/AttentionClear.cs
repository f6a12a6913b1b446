using System;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RouterCard.GenericControl
{
    /// <summary>
    /// Clears the rack's attention leds when instructed to do so, invovking the global clear function on
    /// this managed device when the parameter is asserted. This is only meaningful when we are the master of
    /// the managed device.
    /// </summary>
    class AttentionClear
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the AttentionClear class.
        /// </summary>
        public AttentionClear(MadiPortDriver port, DeviceCollection devices, int index)
        {
            // The assigner arguments come from the port, so every rack on the same port shares one
            // index layout for its functions.
            AssignerRegularity assignerRegularity;
            int firstAssignerMemberIndex, numberOfPartsPerAssigner;
            port.GetAssignerFunctionArguments(out assignerRegularity, out firstAssignerMemberIndex, out numberOfPartsPerAssigner);

            this.devices = devices;
            deviceIndex = index;
            // The parameter name uses a one-based device number, so index 0 gives
            // "ClearRackAttentionLeds1".
            attentionClearAll = new ClearAttentionLedsParameterController(
                                "ClearRackAttentionLeds" + (index + 1),
                                assignerRegularity,
                                firstAssignerMemberIndex,
                                numberOfPartsPerAssigner);

            //
            //  Register neccesary event handlers and events.
            //
            this.devices.CollectionChanged += new EventHandler(DevicesCollection_CollectionChanged);
            // Settings events arrive for every device in the collection, and the handler filters
            // them down to this instance's index.
            this.devices.SettingsChanged += new EventHandler<SettingsEventArgs>(Devices_SettingsChanged);

            //
            //  Do initial ports and subdevices config.
            //
            ConfigureForDevices();

            //
            //  Register our clearing function with the global clear all function.
            //
            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(attentionClearAll.GenericFunction as BoolGenericFunction);
        }
        #endregion

        #region Public And Overriden Methods

        /// <summary>
        /// Gets the parameter controller used to access the Attention Led Clear All parameter.
        /// </summary>
        /// <value>The parameter controller used to access the Attention Led Clear All parameter.</value>
        public IControlsParameter<bool> AttentionClearAll
        {
            get
            {
                return attentionClearAll;
            }
        }
        #endregion

        #region Non-Published Properties
        //--------------------------------------------------------------------
        /// <summary>
        /// Gets the device our parameter is to be applied to.
        /// </summary>
        /// <value>The device our parameter is to be applied to.</value>
        //--------------------------------------------------------------------
        private DeviceDriverBase Device
        {
            get
            {
                return devices.GetDevice(deviceIndex);
            }
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Gets or sets a value indicating whether this instance is master of the managed device.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is master of the managed device; otherwise, <c>false</c>.
        /// </value>
        //--------------------------------------------------------------------
        private bool IsMasterOfManagedDevice
        {
            get
            {
                return isMasterOfManagedDevice;
            }
            set
            {
                isMasterOfManagedDevice = value;
            }
        }
        #endregion

        #region Non-Published Methods
        //--------------------------------------------------------------------
        /// <summary>
        /// Handles the CollectionChanged event of the associated DevicesCollection control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs" /> instance containing the event data.</param>
        //--------------------------------------------------------------------
        private void DevicesCollection_CollectionChanged(object sender, EventArgs e)
        {
            ConfigureForDevices();
        }
        //--------------------------------------------------------------------
        /// <summary>
        /// Handles the SettingsChanged event of the Devices host.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="SettingsEventArgs"/> instance containing the event data.</param>
        //--------------------------------------------------------------------
        private void Devices_SettingsChanged(object sender, SettingsEventArgs e)
        {
            // Ignore settings changes for other devices, so that each instance reconfigures only
            // for its own index.
            if (e.DeviceIndex != deviceIndex)
            {
                return;
            }

            // Only device-level settings can change HostHasTx, so other kinds of settings do not
            // trigger a reconfigure.
            if (e.Settings is NetworkTypes.IODevice.DeviceSettings)
            {
                ConfigureForDevices();
            }
        }
        #endregion

        #region Non-Public Methods
        //--------------------------------------------------------------------
        /// <summary>
        /// Reconfigures parameter for device or none.
        /// </summary>
        //--------------------------------------------------------------------
        private void ConfigureForDevices()
        {
            DeviceDriverBase device = Device;

            // Devices without a router card, or an empty index, fall through to the detach below,
            // so the controller is never left attached to a stale parameter.
            if (device != null && device as IHostsRouterCard != null)
            {
                Card041 card041 = ((IHostsRouterCard)device).RouterCard;

                if (card041 != null)
                {
                    // HostHasTx is compared with true explicitly, which makes a null value count
                    // as not master.
                    IsMasterOfManagedDevice = device.Settings.HostHasTx == true;

                    // When this host is master, the control is attached without pushing a value.
                    // Otherwise it is attached but fully disabled, so the network cannot clear the
                    // lights.
                    card041.AttentionClearAll.NetParameter.Attach(attentionClearAll, IsMasterOfManagedDevice ? ControlLevel.DontSet : ControlLevel.FullyDisabled);
                    return;
                }
            }

            // Detach only when a parameter is currently attached, because Parameter is null after
            // a previous detach or before any attach.
            Parameter parameter = attentionClearAll.Parameter;

            if (parameter != null)
            {
                parameter.Detach(attentionClearAll);
            }
        }
        #endregion

        #region Non-Published Fields
        private readonly DeviceCollection devices;
        private readonly int deviceIndex;
        private readonly ParameterController<bool> attentionClearAll;
        private bool isMasterOfManagedDevice;
        #endregion
    }
}
