/*
 * Builds the four GPI channels for one slot, making inputs or outputs according to the profile's
 * IoStyle.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace MadiBridge.Driver
{
    internal sealed class GpiChannelsBuilder : DeviceIOBuilder
    {
        private const int GPI_COUNT = 4;

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.None:
                    // None has no channels and is rejected, and any style not listed here falls
                    // through to the range exception.
                    throw new ArgumentException();
                case IoStyle.Input:
                    // Indexes run from 1 to 4 rather than 0 to 3, so slot s yields GpiInput(s,1)
                    // through GpiInput(s,4) as a DeviceIO array.
                    return Enumerable.Range(1, GPI_COUNT).Select(index => new GpiInput(ioFamilyProfile.Slot, index)).ToArray<DeviceIO>();
                case IoStyle.Output:
                    return Enumerable.Range(1, GPI_COUNT).Select(index => new GpiOutput(ioFamilyProfile.Slot, index)).ToArray<DeviceIO>();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
