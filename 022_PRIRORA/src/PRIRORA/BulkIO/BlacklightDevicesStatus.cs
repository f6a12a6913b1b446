/*
 * Holds one BlacklightDeviceType per device index in a fixed-size array and raises
 * DeviceTypeChanged on every write. The constructor and ResetDeviceTypes fill every slot with
 * None, SetDeviceType writes one slot after a range check, and DeviceTypes exposes the array as
 * index and type pairs for consumers that replay the current state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.BulkIO
{
    public class BlacklightDevicesStatus
    {
        public const BlacklightDeviceType DefaultDeviceType = BlacklightDeviceType.None;
        readonly BlacklightDeviceType[] deviceTypes;

        public BlacklightDevicesStatus(int numDevices)
        {
            deviceTypes = new BlacklightDeviceType[numDevices];
            // No handler can be subscribed during construction, so the events raised by this reset
            // reach nobody.
            ResetDeviceTypes();
        }

        public IEnumerable<KeyValuePair<int, BlacklightDeviceType>> DeviceTypes
        {
            get
            {
                // The query is lazy over the live array, so each enumeration sees current values;
                // the element position becomes the Key.
                return deviceTypes.Select(ToIndexedPair);
            }
        }

        public void ResetDeviceTypes()
        {
            for (int deviceIndex = 0; deviceIndex < deviceTypes.Length; deviceIndex++)
            {
                deviceTypes[deviceIndex] = DefaultDeviceType;
                OnDeviceTypeChanged(new BlacklightDeviceTypeEventArgs(deviceIndex, DefaultDeviceType));
            }
        }

        public bool SetDeviceType(int index, BlacklightDeviceType deviceType)
        {
            // A negative index or one at or past the length returns false without raising; writing
            // the same type again still raises the event.
            if (index < 0 || index >= deviceTypes.Length)
                return false;

            deviceTypes[index] = deviceType;
            OnDeviceTypeChanged(new BlacklightDeviceTypeEventArgs(index, deviceType));
            return true;
        }

        public event EventHandler<BlacklightDeviceTypeEventArgs> DeviceTypeChanged;

        void OnDeviceTypeChanged(BlacklightDeviceTypeEventArgs e)
        {
            EventHandler<BlacklightDeviceTypeEventArgs> handler = DeviceTypeChanged;

            if (handler != null)
                handler(this, e);
        }

        static KeyValuePair<int, BlacklightDeviceType> ToIndexedPair(BlacklightDeviceType deviceType, int index)
        {
            return new KeyValuePair<int, BlacklightDeviceType>(index, deviceType);
        }
    }
}
