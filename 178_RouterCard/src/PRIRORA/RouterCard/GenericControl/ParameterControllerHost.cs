/*
 * Gives one device index on a MADI port a boolean controller for clearing its rack's attention
 * LEDs. The controller is registered with the global clear-all function, and is attached to the
 * router card's AttentionClearAll parameter whenever the device or its settings change. Full
 * control is granted only when the device settings report that the host has TX; otherwise the
 * mapping gets no control. When no router card device is at the index, the mapping is detached
 * from any parameter it was attached to.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RouterCard.GenericControl
{
    internal class ParameterControllerHost
    {
        private readonly DeviceCollection devices;
        private readonly int deviceIndex;
        private readonly ParameterController<bool> controller;
        private bool isMaster;

        public ParameterControllerHost(MadiPortDriver port, DeviceCollection hosteddevices, int index)
        {
            AssignerRegularity regularity;
            int dimensivity;
            int dimension;
            Extensions.GetAssignerFunctionArguments(port, out regularity, out dimensivity, out dimension);
            devices = hosteddevices;
            deviceIndex = index;
            // Names are one-based, so index 0 gives "ClearRackAttentionLeds1".
            controller = new IODevice.GenericControl.ClearAttentionLedsParameterController("ClearRackAttentionLeds" + (index + 1), regularity, dimensivity, dimension);
            devices.CollectionChanged += OnCollectionChanged;
            devices.SettingsChanged += OnSettingsChanged;
            UpdateAttachment();
            // Lets the global clear-all command also drive this rack's controller.
            BulkIO.GenericControl.Functions.GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(((controller as ParameterController).GenericFunction as GenericFunctionLib.BoolGenericFunction));
        }

        public IControlsParameter<bool> ClearAttentionLedsController
        {
            get { return controller; }
        }

        private DeviceDriverBase Device
        {
            get { return devices.GetDevice(deviceIndex); }
        }

        private bool HostIsMasterOfManagedDevice
        {
            get { return isMaster; }
            set { isMaster = value; }
        }

        [Export(typeof (IControlsIndexedDevice))]
        private class IndexedDeviceExporter : IControlsIndexedDevice
        {
            void IControlsIndexedDevice.ProcessDeviceIndexOnPort(PrimaryMadiPortDriver host, DeviceCollection devices, int index)
            {
                // The new host is not stored here; it stays reachable through its subscriptions to
                // the device collection events.
                new ParameterControllerHost(host, devices, index);
            }
        }

        private void OnCollectionChanged(object sender, EventArgs e)
        {
            UpdateAttachment();
        }

        private void OnSettingsChanged(object sender, SettingsEventArgs e)
        {
            // Settings events for other indexes, or for other settings types, leave the attachment
            // unchanged.
            if (e.DeviceIndex != deviceIndex)
            {
                return;
            }

            if (!(e.Settings is NetworkTypes.IODevice.DeviceSettings))
            {
                return;
            }

            UpdateAttachment();
        }

        private void UpdateAttachment()
        {
            DeviceDriverBase device = Device;

            if (device != null)
            {
                IHostsRouterCard cardHost = device as IHostsRouterCard;
                if (cardHost != null)
                {
                    Card041 card = cardHost.RouterCard;
                    if (card != null)
                    {
                        bool? hostHasTx = device.Settings.HostHasTx;
                        // A null HostHasTx counts as not master, so that case gets no control.
                        HostIsMasterOfManagedDevice = hostHasTx.HasValue && hostHasTx.Value;
                        // Attach runs again on every collection or settings change, which is how
                        // the control level follows changes to HostHasTx.
                        card.AttentionClearAll.NetParameter.Attach((IMapsToParameter)ClearAttentionLedsController, HostIsMasterOfManagedDevice ? ControlLevel.FullControl : ControlLevel.NoControl);
                        return;
                    }
                }
            }

            IMapsToParameter mapping = (IMapsToParameter)ClearAttentionLedsController;
            // Detach only when attached, so a repeated change with no card does nothing.
            if (mapping.Parameter != null)
            {
                mapping.Parameter.Detach(mapping);
            }
        }
    }
}
