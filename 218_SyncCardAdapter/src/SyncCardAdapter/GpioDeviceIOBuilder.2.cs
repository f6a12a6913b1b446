/*
 * Describes a sync card's GPIO hardware as device IO: one general-purpose-input Io in the
 * profile's slot, holding one component per input. The input count comes from the IO style, so
 * only SFP and BNC profiles can be built, and any other style throws before an Io is created.
 */
using System;
using System.Globalization;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using Signals = PRIRORA.SolraLor.Signals;

namespace SyncCardAdapter
{
    class GpioDeviceIOBuilder : DeviceIOBuilder
    {
        public const int MaxCount = int.MaxValue;

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            var inputs = GetInputCount(ioFamilyProfile);

            var io = new Io(ioFamilyProfile.Slot, 1, ioFamilyProfile.IoStyle, 1.ToString(CultureInfo.InvariantCulture), Signals.GPInput, uint.MaxValue);
            {
                // Component numbers run from 1 to inputs inclusive, so 12 inputs give components
                // "1" through "12", each named by its invariant-culture number.
                Component[] components = Enumerable.Range(1, inputs).Select(componentNumber =>
                        new Component(io, (ushort)componentNumber, componentNumber.ToString(CultureInfo.InvariantCulture), Signals.GPInput, uint.MaxValue))
                    .ToArray();

                return new[] {new DeviceIO(io, components) };
            }
        }

        private static int GetInputCount(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.SFP:
                case IoStyle.BNC:
                    return 12;
                default:
                    throw new InvalidOperationException("Invalid I/O style");
            }
        }
    }
}
