/*
 * Turns an I/O family profile into an array of device I/O entries, one per integer yielded by
 * AssignerRegularityHelper.AllRegulars for the Octet regularity. Each entry pairs an Io, named by
 * its number string, with one Component numbered 1, both carrying the EncodeStream signal and
 * UnboundedLimit.
 */
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace IpMidi {
    internal class MidiPortDeviceIOBuilder : DeviceIOBuilder {
        /// <summary>
        /// Equals int.MaxValue, the largest value an int can hold.
        /// </summary>
        public const int UnboundedLimit = 2147483647;
        const int ComponentNumber = 1;

        public MidiPortDeviceIOBuilder() : base() { }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile) {
            return AssignerRegularityHelper.AllRegulars(AssignerRegularity.Octet).Select (

            delegate (int portNumber) {
                var io = new Io(ioFamilyProfile.Slot, (ushort) portNumber, ioFamilyProfile.IoStyle, portNumber.ToString(),
                                        Signals.EncodeStream, UnboundedLimit);

                var metadata = new Component(io, ComponentNumber, 1.ToString(), Signals.EncodeStream, UnboundedLimit);
                return new DeviceIO(io, new[] { metadata });
            }
            ).ToArray();



        }
    }
}
