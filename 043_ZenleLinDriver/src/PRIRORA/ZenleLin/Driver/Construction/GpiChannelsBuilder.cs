using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.ZenleLin.Driver.Construction
{
    /// <summary>
    /// Builds the GPI channels of a ZenleLin: its GPI inputs on the input slot and its GPI outputs on
    /// the output slot, numbered from 1.
    /// </summary>
    internal sealed class GpiChannelsBuilder : DeviceIOBuilder
    {
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.None:
                    throw new ArgumentException();
                case IoStyle.Input:
                    return Enumerable.Range(1, Constants.GpiInputCount)
                        .Select(index => new GpiInput(ioFamilyProfile.Slot, index))
                        .ToArray<DeviceIO>();
                case IoStyle.Output:
                    return Enumerable.Range(1, Constants.GpiOutputCount)
                        .Select(index => new GpiOutput(ioFamilyProfile.Slot, index))
                        .ToArray<DeviceIO>();
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
