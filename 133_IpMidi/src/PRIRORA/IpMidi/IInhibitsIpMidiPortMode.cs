/*
 * Contract for deciding whether a requested MIDI port mode is blocked, given the current mode.
 */
using PRIRORA.MidiUtilsLib;

namespace PRIRORA.IpMidi
{
    public interface IInhibitsIpMidiPortMode
    {
        bool PortModeIsInhibited(MidiPortMode currentMode, MidiPortMode modeToVarify);
    }
}
