/*
 * This is the receiving side of the MIDI layer: an implementer gets one callback per incoming
 * message kind, with channel messages arriving as a channel plus data values and system messages
 * as raw byte arrays, and it exposes its MidiHandler.
 */
namespace PRIRORA.IpMidi
{
    public interface IMidiInterface
    {
        MidiHandler MidiHandler { get; set; }
        void ReceiveNoteOn(int channel,
            int note,
            int velocity);
        void ReceiveNoteOff(int channel,
            int note,
            int velocity);
        void ReceiveAfterTouch(int channel,
            int note,
            int pressure);
        void ReceiveController(int channel,
            int controller,
            int value);
        void ReceiveChannelPressure(int channel,
            int value);
        void ReceivePitchWheel(int channel,
            int controller,
            int value);
        void ReceiveQuarterFrame(byte[] data);
        void ReceiveRetransmit(byte[] data);
        void ReceiveRealtimeSystemExclusive(byte[] data);
        void ReceivePriroraSystemExclusive(byte[] data);
        void ReceiveDawSystemExclusive(byte[] data);
    }

    /// <summary>
    /// These are the uses a port can be set to; besides None there is only a DAW mode and a
    /// timecode mode.
    /// </summary>
    public enum IpMidiPortMode
    {
        None,
        Daw,
        Timecode,
    }
}
