/*
 * Gives each device index on a primary MADI port a boolean control that clears the attention LEDs
 * of a rack device hosting a router card. The control is mapped onto the router card's clear-all
 * network parameter. It gets full control only when the device settings report that the host has
 * transmit, and no control otherwise; with no router card it is detached. The mapping is redone on
 * every device collection change and on device-settings changes for this index, and the control's
 * generic function is also registered with the global clear-all function.
 */
namespace RouterCard.GenericControl
{
    using System;
    using System.ComponentModel.Composition;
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
    using PRIRORA.RouterCard;

    /// <summary>
    /// Controls clearing of the attention LEDs of a rack device that hosts a router card.
    /// </summary>
    internal sealed class RackAttentionLedsControl
    {
        private readonly DeviceCollection devices;
        private readonly int deviceIndex;
        private readonly ParameterController<bool> clearAttentionLedsController;

        public RackAttentionLedsControl(MadiPortDriver port, DeviceCollection devices, int deviceIndex)
        {
            PRIRORA.BulkIO.GenericControl.Extensions.GetAssignerFunctionArguments(port, out AssignerRegularity regularity, out int primaryIndex, out int secondaryIndex);
            this.devices = devices;
            this.deviceIndex = deviceIndex;
            // Parameter names are one-based, so device index 0 gives ClearRackAttentionLeds1.
            clearAttentionLedsController = new ClearAttentionLedsParameterController("ClearRackAttentionLeds" + (deviceIndex + 1), regularity, primaryIndex, secondaryIndex);
            this.devices.CollectionChanged += OnDevicesChanged;
            this.devices.SettingsChanged += OnSettingsChanged;
            AttachToRouterCard();
            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(clearAttentionLedsController.GenericFunction as BoolGenericFunction);
        }

        /// <summary>
        /// Gets the parameter that clears the attention LEDs.
        /// </summary>
        public IControlsParameter<bool> ClearAttentionLedsParameter => clearAttentionLedsController;

        private DeviceDriverBase Device => devices.GetDevice(deviceIndex);

        /// <summary>
        /// Set from HostHasTx on each attach to a router card.
        /// </summary>
        private bool HostIsMasterOfManagedDevice { get; set; }

        private void OnDevicesChanged(object sender, EventArgs e)
        {
            AttachToRouterCard();
        }

        private void OnSettingsChanged(object sender, SettingsEventArgs e)
        {
            // Settings events for other device indices, and settings that are not DeviceSettings,
            // are ignored.
            if (e.DeviceIndex != deviceIndex)
            {
                return;
            }
            if (e.Settings is PRIRORA.NetworkTypes.IODevice.DeviceSettings)
            {
                AttachToRouterCard();
            }
        }

        /// <summary>
        /// Attaches the control to the router card of the device, or detaches it when there is none.
        /// </summary>
        private void AttachToRouterCard()
        {
            var device = Device;
            // A missing device, or one without a router card, gives null here and falls through to
            // detaching.
            var routerCard = (device as IHostsRouterCard)?.RouterCard;
            if (routerCard != null)
            {
                // A null HostHasTx counts as false, so the control then gets ControlLevel.None.
                HostIsMasterOfManagedDevice = device.Settings.HostHasTx ?? false;
                routerCard.AttentionClearAll.NetParameter.Attach((IMapsToParameter)ClearAttentionLedsParameter, HostIsMasterOfManagedDevice ? ControlLevel.Full : ControlLevel.None);
                return;
            }

            ((IMapsToParameter)ClearAttentionLedsParameter).Parameter?.Detach((IMapsToParameter)ClearAttentionLedsParameter);
        }

        /// <summary>
        /// Creates the attention LEDs control for each device index on a port.
        /// </summary>
        [Export(typeof(IControlsIndexedDevice))]
        private class IndexedDeviceProcessor : IControlsIndexedDevice
        {
            void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver port, DeviceCollection devices, int deviceIndex)
            {
                // The instance is not stored; its subscriptions on the device collection keep it
                // reachable.
                new RackAttentionLedsControl(port, devices, deviceIndex);
            }
        }
    }
}
