/*
 * Builds the device IO list for an ipMIDI family profile. For every number that
 * AssignerRegularityHelper.AllRegulars yields for the regular-assignment, recall-safe and
 * user-default flags, it creates one Io in the profile's slot and style, gives it a single
 * Component and wraps both in a DeviceIO.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace IpMidi
{
    internal class IpMidiDeviceIOBuilder : DeviceIOBuilder
    {
        /// <summary>
        /// Size passed to both the Io and its Component for every number built here.
        /// </summary>
        public const int UnspecifiedSize = int.MaxValue;
        private const int ComponentId = 1;

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            return AssignerRegularityHelper.AllRegulars(AssignerRegularity.RegularAssignments |
                                                      AssignerRegularity.RecallSafes |
                                                      AssignerRegularity.UserDefaults)
                                          .Select(ioNumber =>
                                          {
                                              // The number is cast to ushort for the Io and also
                                              // used, as text, for its name; in an unchecked cast
                                              // a value above 65535 would wrap.
                                              var ioParent = new Io(ioFamilyProfile.Slot, (ushort)ioNumber, ioFamilyProfile.IoStyle,
                                                                    ioNumber.ToString(), Signals.Select, UnspecifiedSize);

                                              // Each Io gets exactly one Component, always with id
                                              // 1 and name "1", so components differ only by their
                                              // parent Io.
                                              var component = new Component(ioParent, ComponentId,
                                                                            ComponentId.ToString(),
                                                                            Signals.Select, UnspecifiedSize);

                                              return new DeviceIO(ioParent, new Component[] { component });
                                          })
                                          .ToArray();
        }
    }
}
