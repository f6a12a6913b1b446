/*
 * Carries one OSC device index as event data. The index is fixed at construction and read through
 * DeviceIndex.
 */
namespace PRIRORA.AudioServer.OscControl
{
    using System;

    public class OscDeviceIndexEventArgs : EventArgs
    {
        public OscDeviceIndexEventArgs(int deviceIndex)
        {
            this.deviceIndex = deviceIndex;
        }

        public int DeviceIndex => deviceIndex;

        private readonly int deviceIndex;
    }
}
