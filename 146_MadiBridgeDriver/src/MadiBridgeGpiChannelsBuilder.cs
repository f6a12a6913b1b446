/*
 * Builds the four GPI channels of a slot, choosing inputs or outputs by the profile's IO style.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.MadiBridge;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;

namespace MadiBridge.Driver
{
  internal sealed class MadiBridgeGpiChannelsBuilder : DeviceIOBuilder
  {
    public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
    {
      // A Tx profile yields GpiInputDeviceIO numbered 1 to 4 for the profile's slot, and Rx yields
      // GpiOutputDeviceIO 1 to 4. None and any other value throw.
      switch (ioFamilyProfile.IoStyle)
      {
        case IoStyle.None:
          throw new ArgumentException();

        case IoStyle.Tx:
          return Enumerable.Range(1, 4).Select(n => new GpiInputDeviceIO(ioFamilyProfile.Slot, n)).ToArray<DeviceIO>();

        case IoStyle.Rx:
          return Enumerable.Range(1, 4).Select(n => new GpiOutputDeviceIO(ioFamilyProfile.Slot, n)).ToArray<DeviceIO>();

        default:
          throw new ArgumentOutOfRangeException();
      }
    }
  }
}
