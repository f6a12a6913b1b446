/*
 * Prints note, aftertouch, controller, channel-pressure and pitch-wheel input to the console, one
 * line per message, and accepts and discards quarter frames, retransmits and all system-exclusive
 * input.
 */
#nullable enable
using System;

namespace PRIRORA.IpMidi.Misc;

/// <summary>
/// This is a rudimentary MIDI interface to be used in testing ToyDaw and other simple Ipmidi clients.
/// </summary>
public class ToyDawMidiInterface : IMidiInterface
{
    /// <summary>
    /// Set by MidiHandler.InstallMidiInterface on install, and cleared on uninstall if it still
    /// points at that handler; nothing in this class uses it to send.
    /// </summary>
    private PRIRORA.IpMidi.MidiHandler? _midiHandler;

    public PRIRORA.IpMidi.MidiHandler? MidiHandler
    {
        get => _midiHandler;
        set => _midiHandler = value;
    }

    public void ReceiveNoteOn (int channel, int note, int velocity)
    {
        // Each line follows a fixed layout: for example, channel 1, note 60, velocity 100 prints
        // "NoteOn | channel 1 | note 60 | vel 100".
        Console.WriteLine ($"NoteOn | channel {channel} | note {note} | vel {velocity}");
    }

    public void ReceiveNoteOff (int channel, int note, int velocity)
    {
        Console.WriteLine ($"NoteOff | channel {channel} | note {note} | vel {velocity}");
    }

    public void ReceiveAfterTouch (int channel, int note, int pressure)
    {
        Console.WriteLine ($"AfterTouch | channel {channel} | note {note} | pressure {pressure}");
    }

    public void ReceiveController (int channel, int controller, int value)
    {
        Console.WriteLine ($"Controller | channel {channel} | controller {controller} | value {value}");
    }

    public void ReceiveChannelPressure (int channel, int value)
    {
        Console.WriteLine ($"ChannelPressure | channel {channel} | value {value}");
    }

    public void ReceivePitchWheel (int channel, int controller, int value)
    {
        Console.WriteLine ($"PitchWheel | channel {channel} | controller {controller} | value {value}");
    }

    /// <summary>
    /// Timecode, retransmit and system-exclusive data reaching these methods is discarded without
    /// output.
    /// </summary>
    public void ReceiveQuarterFrame (byte[] data)
    {
    }

    public void ReceiveRetransmit (byte[] data)
    {
    }

    public void ReceiveRealtimeSystemExclusive (byte[] data)
    {
    }

    public void ReceivePriroraSystemExclusive (byte[] data)
    {
    }

    public void ReceiveDawSystemExclusive (byte[] data)
    {
    }
}
