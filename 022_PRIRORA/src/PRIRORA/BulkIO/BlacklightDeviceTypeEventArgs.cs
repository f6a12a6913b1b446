/*
 * Carries the device index and new device type for a BlacklightDevicesStatus change event.
 * DeviceType is fixed at construction by its private setter, while Index also has a public setter,
 * so a handler can change it.
 */
using System;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.BulkIO
{
    public class BlacklightDeviceTypeEventArgs : EventArgs
    {
        int index;
        BlacklightDeviceType deviceType;

        public BlacklightDeviceTypeEventArgs(int index, BlacklightDeviceType deviceType)
        {
            Index = index;
            DeviceType = deviceType;
        }

        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        public BlacklightDeviceType DeviceType
        {
            get
            {
                return deviceType;
            }
            private set
            {
                deviceType = value;
            }
        }
    }
}
