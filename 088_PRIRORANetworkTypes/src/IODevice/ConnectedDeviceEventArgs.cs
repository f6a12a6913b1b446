/*
 * Event data naming a device on a numbered connection by its MAC address; both values are fixed at
 * construction.
 */
namespace PRIRORA.NetworkTypes.IODevice {
    using System;
    using System.Net.NetworkInformation;

    public class ConnectedDeviceEventArgs : EventArgs {
        public int ConnectionIndex { get; }

        public PhysicalAddress MacAddress { get; }

        public ConnectedDeviceEventArgs(int connectionIndex, PhysicalAddress macAddress) {
            ConnectionIndex = connectionIndex;
            MacAddress = macAddress;
        }
    }
}
