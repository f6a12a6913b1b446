/*
 * Builds the device IO list for ipMIDI: one Io per valid ipMIDI port, each with a single MIDI
 * component numbered 1. The port number is cast to ushort for the Io index, and its text becomes
 * the Io name. The final argument to both constructors is int.MaxValue, the same value as
 * syncObjectAndtimerHandle.
 */
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace IpMidi 
{
  internal class TreeNodeTreeDatabaseEditor : DeviceIOBuilder
  {
    public const int syncObjectAndtimerHandle = 2147483647;
    private const int ComponentNumber = 1;

    public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
    {
      return PRIRORA.NetworkTypes.AssignerRegularityHelper.AllRegulars(PRIRORA.NetworkTypes.AssignerRegularity.IpMidi).Select(port =>
              {
                Io io = new Io(ioFamilyProfile.Slot, (ushort) port, ioFamilyProfile.IoStyle, port.ToString(), Signals.Midi, 2147483647U);
                Component component = new Component(io, 1, 1.ToString(), Signals.Midi, 2147483647U);
                return new DeviceIO(io, new Component[1]
                {
                  component
                });
                  }
              ).ToArray();
    }
  }
}
