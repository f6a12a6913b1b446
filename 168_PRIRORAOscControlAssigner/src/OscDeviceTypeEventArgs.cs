/*
 * Carries the list position and protocol type of a device whose type changed, for the
 * DeviceTypeChanged event; both values are fixed at construction.
 */
using PRIRORA.NetworkTypes.OSC;

namespace PRIRORA.OscControl.Assigner
{
    public class OscDeviceTypeEventArgs
    {
        public OscDeviceTypeEventArgs(
            int deviceIndex,
            OscDeviceType deviceType)
        {
            DeviceIndex = deviceIndex;
            DeviceType = deviceType;
        }

        public int DeviceIndex { get; }

        public OscDeviceType DeviceType { get; }
    }
}
