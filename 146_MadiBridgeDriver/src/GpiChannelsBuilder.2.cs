/*
 * Turns an I/O family profile into the GPI channel objects for one slot. An input profile yields
 * four GpiInput channels and an output profile four GpiOutput channels, numbered 1 to 4 and all
 * tied to the profile's slot.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;


namespace PRIRORA.MadiBridge.Driver
{
    internal sealed class GpiChannelsBuilder : DeviceIOBuilder
    {
        public GpiChannelsBuilder()
        {
        }


        public override DeviceIO[] BuildDeviceIO(PRIRORA.SolraLor.IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.None:
                    // A profile with no I/O style throws rather than returning an empty array, and
                    // any style not listed here also throws.
                    throw new ArgumentException();
                case IoStyle.Input:
                    return Enumerable.Range(1, 4)
                        .Select(index => new GpiInput(ioFamilyProfile.Slot, index))
                        .ToArray<DeviceIO>();
                case IoStyle.Output:
                    return Enumerable.Range(1, 4)
                        .Select(index => new GpiOutput(ioFamilyProfile.Slot, index))
                        .ToArray<DeviceIO>();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
