#region

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using System;
using System.ComponentModel.Composition;

#endregion

namespace RouterCard.GenericControl
{
    /// <summary>
    ///     Controls the clearing of the rack attention LEDs of a device hosting a router card.
    /// </summary>
    internal sealed class AttentionLedsClearController
    {



        /// <summary>
        ///     The devices on the port.
        /// </summary>
        private readonly DeviceCollection devices;

        /// <summary>
        ///     The index on port.
        /// </summary>
        private readonly int indexOnPort;

        /// <summary>
        ///     The clear attention LEDs controller.
        /// </summary>
        private readonly ParameterController<bool> controller;

        /// <summary>
        ///     The hostIsMasterOfManagedDevice.
        /// </summary>
        private bool hostIsMasterOfManagedDevice;
        #region  构建参数 

        /// <summary>
        ///     Initializes a new instance of the <see cref="AttentionLedsClearController" /> class.
        /// </summary>
        /// <param name="port">
        ///     The port.
        /// </param>
        /// <param name="devices">
        ///     The devices.
        /// </param>
        /// <param name="indexOnPort">
        ///     The index On Port.
        /// </param>
        public AttentionLedsClearController(MadiPortDriver port, DeviceCollection devices, int indexOnPort)
        {
            // The assigner arguments identify this port, so the parameter controller is bound to
            // the same port as the devices it serves.
            AssignerRegularity madiPortId;
            int addressOnPort, numberOnPort;
            port.GetAssignerFunctionArguments(out madiPortId, out addressOnPort, out numberOnPort);
            this.devices = devices;
            this.indexOnPort = indexOnPort;
            // The function name is made one-based, so the device at index 0 on the port gets
            // "ClearRackAttentionLeds1".
            this.controller = new ClearAttentionLedsParameterController("ClearRackAttentionLeds" + (indexOnPort + 1), madiPortId,
                addressOnPort, numberOnPort);
            // Both events lead back to Attach, so the binding follows devices being added, removed
            // or reconfigured for the life of this object.
            this.devices.CollectionChanged += OnCollectionChanged;
            this.devices.SettingsChanged += OnSettingsChanged;
            // The first attach runs before global registration, so the function already has a
            // parameter, or none, when the global clear can reach it.
            Attach();
            // Registering with the global function lets a single clear-all action also drive this
            // per-device clear.
            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(this.controller.GenericFunction
                as PRIRORA.GenericFunctionLib.BoolGenericFunction);
        }
        #endregion

        /// <summary>
        ///     Creates a controller for each indexed device on a port.
        /// </summary>
        [Export(typeof(IControlsIndexedDevice))]
        private class IndexedDeviceProcessor : IControlsIndexedDevice
        {
            #region IControlsIndexedDevice Members

            /// <summary>
            ///     Creates the controller for the device at the index on the port.
            /// </summary>
            /// <param name="port">
            ///     The port.
            /// </param>
            /// <param name="devices">
            ///     The devices.
            /// </param>
            /// <param name="indexOnPort">
            ///     The indexOnPort.
            /// </param>
            void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver port,
                DeviceCollection devices, int indexOnPort)
            {
                // The instance is not kept here; the event subscriptions on the device collection
                // and the global registration hold references to it.
                new AttentionLedsClearController(port, devices, indexOnPort);
            }

            #endregion
        }
        #region  属性布局 

        public PRIRORA.SolraLor.Parameters.IControlsParameter<bool> ClearController
        {
            get
            {
                return controller;
            }
        }

        /// <summary>
        ///     Gets the device.
        /// </summary>
        private DeviceDriverBase Device
        {
            get
            {
                return devices.GetDevice(indexOnPort);
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether host is master of managed device.
        /// </summary>
        private bool HostIsMasterOfManagedDevice
        {
            get
            {
                return hostIsMasterOfManagedDevice;
            }

            set
            {
                hostIsMasterOfManagedDevice = value;
            }
        }
        #endregion
        #region  私有方法 

        /// <summary>
        ///     Reattaches the controller when the devices change.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The event args.
        /// </param>
        private void OnCollectionChanged(object sender, System.EventArgs e)
        {
            Attach();
        }

        /// <summary>
        ///     Reattaches the controller when the settings of the managed device change.
        /// </summary>
        /// <param name="sender">
        ///     The sender.
        /// </param>
        /// <param name="e">
        ///     The e.
        /// </param>
        private void OnSettingsChanged(object sender, SettingsEventArgs e)
        {
            // Settings changes for other devices on the same port are ignored.
            if (e.DeviceIndex != this.indexOnPort)
            {
                return;
            }

            // Only DeviceSettings carry HostHasTx, which decides the control level, so other
            // settings types do not trigger a reattach.
            if (e.Settings is DeviceSettings)
            {
                Attach();
            }
        }

        /// <summary>
        ///     Attaches the controller to the router card of the device, or detaches it
        ///     when there is no router card.
        /// </summary>
        void Attach()
        {
            DeviceDriverBase device = Device;
            if (device != null)
            {
                IHostsRouterCard hasRouterCard = device as IHostsRouterCard;
                if (hasRouterCard != null)
                {
                    Card041 routerCard = hasRouterCard.RouterCard;
                    if (routerCard != null)
                    {
                        // A null HostHasTx counts as not master, the same as false.
                        this.HostIsMasterOfManagedDevice = device.Settings.HostHasTx == true;
                        // When the host is not master, the controller is still attached but with
                        // ControlLevel.None, so operators cannot clear LEDs on a device another
                        // host manages.
                        routerCard.AttentionClearAll.NetParameter.Attach(this.ClearController,
                            this.HostIsMasterOfManagedDevice ? ControlLevel.Operator : ControlLevel.None);
                        // The early return skips the detach below; every path that finds no router
                        // card falls through to it.
                        return;
                    }
                }
            }
            // If the controller was never attached, Parameter is null and nothing is detached.
            ClearController.Parameter?.Detach(ClearController);
        }
        #endregion
    }
}
