/*
 * Builds the timecode device IO for one card slot: a single Io and a single component named "1",
 * both with the timecode data signal at DefaultCapacity. The profile's I/O style is passed through
 * unchecked, so every style is accepted.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SyncCardInterface;

namespace SyncCardAdapter
{
    class TimecodeDeviceIOBuilder : DeviceIOBuilder
    {
        public const int DefaultCapacity = Int32.MaxValue;

        public TimecodeDeviceIOBuilder()
        { }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            var ioEntity = new Io(ioFamilyProfile.Slot, 1, ioFamilyProfile.IoStyle, "1",
                Signals.TIMECODE_DATA, DefaultCapacity);

            // The one component uses the id 1 and the name "1", matching the Io's own number.
            var component = new Component(ioEntity, 1,
                "1", Signals.TIMECODE_DATA, DefaultCapacity);

            var d = new DeviceIO(ioEntity, new[] {component});

            return new[] { d };
        }
    }
}
