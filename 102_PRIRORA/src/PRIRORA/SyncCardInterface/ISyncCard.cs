/*
 * Contract for talking to a sync card. Consumers listen to events for raw MIDI, GPI input,
 * timecode data and card detection. They send MIDI messages, GPO states, frame rate and timecode
 * source through methods that each return a bool result.
 */
using System;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.SyncCardInterface
{
    public interface ISyncCard
    {
        event EventHandler<RawMidiDataEventArgs> RawMidiDataArrived;

        event EventHandler<GpiInputDataEventArgs> GpiInputDataArrived;

        event EventHandler<TimecodeDataEventArgs> TimecodeDataArrived;

        event EventHandler SyncCardDetected;

        bool SyncCardIsDetected { get; }

        bool SendMidiMessage(MidiMessage midiMessage);

        bool SendGpiOutputStates(GpioCollection gpiOuputStates);

        bool SendFrameRate(eFrameRate requested);

        bool SendTimecodeSource(TimecodeSourceNames source);
    }
}
