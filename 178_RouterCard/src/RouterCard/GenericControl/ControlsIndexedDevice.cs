/*
 * Handles one device index on a MADI port. It creates a clear-attention-LEDs parameter controller
 * named after that index and registers the controller's generic function with the global clear-all
 * function. It keeps the controller attached to the AttentionClearAll parameter of the router card
 * hosted by the device at that index. The attachment is recomputed on construction, on any
 * collection change and on DeviceSettings changes for this index. When the device, its hosting
 * interface or its router card is absent, the controller is detached from whatever parameter it
 * maps to.
 */
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using System;
using System.ComponentModel.Composition;

namespace RouterCard.GenericControl
{
    /// <summary>
    /// Controls clearing of the attention LEDs of a router card hosted by an indexed device.
    /// </summary>
    internal sealed class ControlsIndexedDevice
    {
        private readonly DeviceCollection devices;
        private readonly int deviceIndex;
        private readonly ParameterController<bool> clearAttentionLedsController;
        /// <summary>
        /// Recomputed on every successful attachment. It only chooses the control level passed to
        /// Attach.
        /// </summary>
        private bool hostIsMaster;

        /// <summary>
        /// Initializes a new instance of the ControlsIndexedDevice class.
        /// </summary>
        /// <param name="madiPort">The MADI port the device is connected to.</param>
        /// <param name="devices">The devices on the port.</param>
        /// <param name="deviceIndex">The index of the device on the MADI port.</param>
        public ControlsIndexedDevice(MadiPortDriver madiPort, DeviceCollection devices, int deviceIndex)
        {
            AssignerRegularity hostRegularity;
            int hostPortIndex;
            int hostDeviceIndex;
            // These host arguments tie the controller to the assigner host of this port.
            madiPort.GetAssignerFunctionArguments(out hostRegularity, out hostPortIndex, out hostDeviceIndex);

            this.devices = devices;
            this.deviceIndex = deviceIndex;

            clearAttentionLedsController = new ClearAttentionLedsParameterController(
                "ClearRackAttentionLeds" + (deviceIndex + 1), hostRegularity, hostPortIndex, hostDeviceIndex);

            this.devices.CollectionChanged += OnDevicesChanged;
            this.devices.SettingsChanged += OnSettingsChanged;

            // The initial attachment covers a device that is already present before any change
            // event fires.
            UpdateAttachment();

            // Registration lets the global clear-all function drive this device's clear function
            // too.
            PRIRORA.BulkIO.GenericControl.Functions.GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(
                ((ParameterController)clearAttentionLedsController).GenericFunction as BoolGenericFunction);
        }

        /// <summary>
        /// Gets the parameter controller for this device.
        /// </summary>
        public IControlsParameter<bool> ClearAttentionLedsControl
        {
            get { return clearAttentionLedsController; }
        }

        private DeviceDriverBase Device
        {
            get
            {
                // A null result is treated by UpdateAttachment as no device at this index.
                return devices.GetDevice(deviceIndex);
            }
        }
        private bool HostIsMasterOfManagedDevice
        {
            get { return hostIsMaster; }
            set { hostIsMaster = value; }
        }

        private void OnDevicesChanged(object sender, EventArgs e)
        {
            UpdateAttachment();
        }
        private void OnSettingsChanged(object sender, SettingsEventArgs e)
        {
            // Settings changes for other indices on the same port are ignored.
            if (e.DeviceIndex != deviceIndex)
            {
                return;
            }
            // Only DeviceSettings can change HostHasTx, which decides the control level.
            if (!(e.Settings is DeviceSettings))
            {
                return;
            }
            UpdateAttachment();
        }
        private void UpdateAttachment()
        {
            DeviceDriverBase thisDevice = Device;

            if (thisDevice != null)
            {
                IHostsRouterCard hostsRouterCard = thisDevice as IHostsRouterCard;
                if (hostsRouterCard != null)
                {
                    Card041 hostedRouterCard = hostsRouterCard.RouterCard;
                    if (hostedRouterCard != null)
                    {
                        // Any value other than true gives ControlLevel.None, so the controller can
                        // only write when the host transmits to the device.
                        HostIsMasterOfManagedDevice = thisDevice.Settings.HostHasTx == true;

                        ((DeviceParameter)hostedRouterCard.AttentionClearAll).NetParameter.Attach(
                            (IMapsToParameter)ClearAttentionLedsControl,
                            HostIsMasterOfManagedDevice ? ControlLevel.Writeable : ControlLevel.None);

                        // Returning here skips the detach that every failed lookup falls through
                        // to.
                        return;
                    }
                }
            }

            Parameter thisParameter = ((IMapsToParameter)ClearAttentionLedsControl).Parameter;

            if (thisParameter != null)
            {
                // Detaching only happens when a parameter is mapped, so repeated updates with no
                // device do nothing.
                thisParameter.Detach((IMapsToParameter)ClearAttentionLedsControl);
            }
        }

        /// <summary>Creates the attention LED control for each device on a MADI port.</summary>
        [Export(typeof(IControlsIndexedDevice))]
        private class Factory : IControlsIndexedDevice
        {
            void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver madiPort, DeviceCollection devices, int deviceIndex)
            {
                // The instance is not stored. It stays reachable through the handlers it
                // subscribed on the device collection.
                new ControlsIndexedDevice(madiPort, devices, deviceIndex);
            }
        }
    }
}
