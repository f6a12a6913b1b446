/*
 * Holds two helpers for generic device control. An extension method turns a device driver's
 * network connections into display strings. A function drives an LED from whether the driver has
 * been browsed. The LED function follows the base class's current driver by moving its event
 * subscription on each driver change, and it refreshes whenever that driver reports a browse-state
 * change.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.GenericControl;

namespace TempestDante.IODevice.GenericControl
{
    static class DanteDeviceDriverExtensions
    {
        /// <summary>
        /// Returns one string per network connection, in NetworkConnections order. When online,
        /// each string is the remote interface's IP, or empty if the connection is null or its
        /// interface is down. When offline, every entry is empty, but the list keeps the same
        /// length so positions still match connections.
        /// </summary>
        public static List<string> ProcessPlugin(this DanteDeviceDriver deviceDriver)
        {
            string GetAddress(DeviceConnection connection)
            {
                if (connection == null)
                    return string.Empty;

                var interfaceStatus = connection.RemoteInterfaceStatus;
                if (!interfaceStatus.IsUp)
                    return string.Empty;

                return interfaceStatus.IpAddress.ToString();
            };

            string GetBlank(DeviceConnection connection)
            {
                return string.Empty;       
            };

            DeviceConnection GetConnection(KeyValuePair<NetworkId, DeviceConnection> pair) =>
                pair.Value;

            return (deviceDriver.IsOnline ? deviceDriver.NetworkConnections.Select(GetConnection).Select(GetAddress) : deviceDriver.NetworkConnections.Select(GetConnection).Select(GetBlank)).ToList();
        }
    }

    sealed class DeviceHasBeenBrowsedFunction : DeviceStatusAssignerFunction
    {
        public DeviceHasBeenBrowsedFunction(FunctionId functionId)
            : base(functionId, DisplayAs.LedValue, LedValueEventArgs.Off)
        {
        }

        /// <summary>
        /// Unsubscribes from the old driver and subscribes to the new one. Without this, changes on
        /// a replaced driver would still trigger refreshes, and the new driver's changes would be
        /// missed.
        /// </summary>
        protected override void HandleDeviceChanged(PRIRORA.TempestDante.IODevice.DanteDeviceDriver oldDeviceDriver)
        {
            base.HandleDeviceChanged(oldDeviceDriver);
            if (oldDeviceDriver != null)
                oldDeviceDriver.HasBeenBrowsedChanged -= HandleHasBeenBrowsedChanged;
            var deviceDriver = DanteDeviceDriver;
            if (deviceDriver != null)
                deviceDriver.HasBeenBrowsedChanged += HandleHasBeenBrowsedChanged;
        }

        private void HandleHasBeenBrowsedChanged(object sender, System.EventArgs e)
        {
            Refresh();
        }

        protected override void RefreshDisplays()
        {
            SendToDisplays(GetLedValue());
        }

        /// <summary>
        /// Returns Off when there is no driver or the driver has not been browsed, and On only when
        /// both hold.
        /// </summary>
        private LedValueEventArgs GetLedValue()
        {
            var deviceDriver = DanteDeviceDriver;
            if (deviceDriver == null)
                return LedValueEventArgs.Off;

            if (!deviceDriver.HasBeenBrowsed)
                return LedValueEventArgs.Off;

            return LedValueEventArgs.On;
        }

        [System.ComponentModel.Composition.Export(typeof (IBuildsDeviceControlComponent))]
        class Builder :IBuildsDeviceControlComponent
        {
            IDeviceControlComponent IBuildsDeviceControlComponent.Build(PRIRORA.NetworkTypes.AssignerRegularity regularity, int index)
            {
                return new DeviceHasBeenBrowsedFunction(new PRIRORA.NetworkTypes.FunctionId("DeviceHasBeenBrowsed", regularity, index));
            }
        }
    }
}
