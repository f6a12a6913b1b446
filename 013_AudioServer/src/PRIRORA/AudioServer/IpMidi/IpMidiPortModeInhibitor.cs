using PRIRORA.IpMidi;
using PRIRORA.MidiUtilsLib;

namespace PRIRORA.AudioServer.IpMidi
{
    /// <summary>
    /// The audio server's rule for its ipMIDI ports: a port serves one mode at a time, so the mode
    /// in use inhibits every other mode until the port is reset.
    /// </summary>
    public class IpMidiPortModeInhibitor : IInhibitsIpMidiPortMode
    {
        public bool PortModeIsInhibited(MidiPortMode currentMode, MidiPortMode modeToVarify)
        {
            return currentMode != MidiPortMode.None && currentMode != modeToVarify;
        }
    }
}
