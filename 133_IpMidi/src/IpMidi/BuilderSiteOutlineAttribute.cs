/*
 * Turns every number from AssignerRegularityHelper.AllRegulars(Both) into one MIDI DeviceIO. Each
 * io takes its slot and style from the given profile and holds one component.
 */
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

using PRIRORA.NetworkTypes;

namespace IpMidi
{
    /// <summary>
    /// Constructs <see cref="PRIRORA.IODevice.DeviceIO"/> instances,
    /// each holding one MIDI io with a single component.
    /// </summary>
    internal class BuilderSiteOutlineAttribute
        : DeviceIOBuilder
    {
        /// <summary>
        /// Passed unchanged to every Io and Component built here.
        /// </summary>
        public const int UserData = int.MaxValue;

        private const int ComponentNumber = 1;

        public BuilderSiteOutlineAttribute()
        {
        }


        public override DeviceIO[] BuildDeviceIO( IoFamilyProfile ioFamilyProfile )
        {
            const Signals signal = Signals.Midi;

            // The output has one DeviceIO per returned number, in the sequence's order.
            return AssignerRegularityHelper.AllRegulars( AssignerRegularity.Both )
                .Select( CreateDeviceIO )
                .ToArray();


            DeviceIO CreateDeviceIO( int ioNumber )
            {
                // The io's name is its number as text.
                var io = new Io( ioFamilyProfile.Slot, (ushort) ioNumber, ioFamilyProfile.IoStyle, ioNumber.ToString(), signal, UserData );

                // The component is numbered and named 1 and carries the io's MIDI signal.
                var component = new Component( io, ComponentNumber, ComponentNumber.ToString(), signal, UserData );

                return new DeviceIO( io, new[] { component } );
            }
        }
    }
}
