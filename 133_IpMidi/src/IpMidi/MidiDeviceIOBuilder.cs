/*
 * Builds the MIDI device IO list: one DeviceIO for each value AssignerRegularityHelper.AllRegulars
 * yields for AssignerRegularity.Midi, each wrapping an Io and a single logical Component, both
 * carrying digital message signals and NoTimeout.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Domains;

namespace IpMidi
{
    class MidiDeviceIOBuilder : DeviceIOBuilder
    {
        /// <summary>
        /// Passed as the timeout to every Io and Component built here.
        /// </summary>
        public const int NoTimeout = Int32.MaxValue; // forever
        const int ComponentNumber = 1;

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            return AssignerRegularityHelper.AllRegulars(AssignerRegularity.Midi)
                .Select(output =>
            {
                // The value, cast to ushort, becomes the Io number and its ToString text becomes
                // the Io name, both within the profile's slot and IO style.
                var io = new Io(
                    ioFamilyProfile.Slot,
                    (ushort)output,
                    ioFamilyProfile.IoStyle,
                    output.ToString(),
                    Signals.DigitalMessage,
                    NoTimeout);

                var logicalComponent = new Component(
                    io,
                    (ushort)ComponentNumber, // There is only one logicalComponent.
                    ComponentNumber.ToString(),
                    Signals.DigitalMessage,
                    NoTimeout);
                
                return new DeviceIO(io, new[] { logicalComponent });
            })
            .ToArray();
        }
    }
}
