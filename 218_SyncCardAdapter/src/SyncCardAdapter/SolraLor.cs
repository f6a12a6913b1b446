/*
 * Describes the sync card's device I/O in the form the routing layer builds on. InputsBuilder
 * yields one video-input Io with a single component, and OutputsBuilder yields one video-output Io
 * with one component per port. Both take the slot and I/O style from the family profile and use
 * int.MaxValue as the id.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace SyncCardAdapter
{
    internal class InputsBuilder : DeviceIOBuilder
    {
        public const int DefaultIoId = int.MaxValue;

        public InputsBuilder()
        {
        }
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            var io = new Io(ioFamilyProfile.Slot, 1, ioFamilyProfile.IoStyle, "1", Signals.IO_GUI_VIDEO_INPUT, DefaultIoId);
            var component = new Component(io, 1, "1", Signals.IO_GUI_VIDEO_INPUT, DefaultIoId);

            return new [] { new DeviceIO(io, new[] { component }) };
        }
    }

    internal class OutputsBuilder : DeviceIOBuilder
    {
        public const int DefaultIoId = int.MaxValue;

        public OutputsBuilder()
        {
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // The count is taken first, so an unsupported style throws before any Io is built.
            int timecodePortCount = GetComponentCount(ioFamilyProfile);
            var io = new Io(ioFamilyProfile.Slot, 1, ioFamilyProfile.IoStyle, "1", Signals.IO_GUI_VIDEO_OUTPUT, DefaultIoId);
            // Components are numbered from 1. For example, 12 ports give numbers 1 to 12, named
            // "1" to "12" with the invariant culture so the names do not depend on locale.
            var components = Enumerable.Range(1, timecodePortCount)
                .Select(number => new Component(io, (ushort) number,
                    number.ToString(System.Globalization.CultureInfo.InvariantCulture),
                    Signals.IO_GUI_VIDEO_OUTPUT, DefaultIoId))
                .ToArray();
            return new[] { new DeviceIO(io, components) };
        }

        private static int GetComponentCount(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                // Both local styles give 12 components, the same as GpoCount in the outputs
                // driver.
                case IoStyle.LocalMotherboard:
                    return 12;
                case IoStyle.LocalHardware:
                    return 12;
                default:
                    throw new InvalidOperationException("Invalid I/O style");
            }
        }
    }
}
