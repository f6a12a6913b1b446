/*
 * Implements IMidiInterface as a console stub that prints each note on, note off, aftertouch,
 * controller, channel pressure and pitch wheel call with its arguments on one line. The quarter
 * frame, retransmit and three system exclusive methods accept their bytes and do nothing.
 */
namespace PRIRORA.MidiUtilsLib.Diagnostics
{
    using System;

    public class ToyDawMidiInterface : IMidiInterface
    {
        /// <summary>
        /// Only stored; nothing in this class reads it.
        /// </summary>
        public MidiHandler MidiHandler { get; set; }

        public ToyDawMidiInterface()
        {
        }

        public void ReceiveNoteOn(int channel, int note, int velocity)
        {
            Console.WriteLine("NoteOn | channel {0} | note {1} | vel {2}", channel, note, velocity);
        }

        public void ReceiveNoteOff(int channel, int note, int velocity)
        {
            Console.WriteLine("NoteOff | channel {0} | note {1} | vel {2}", channel, note, velocity);
        }

        public void ReceiveAfterTouch(int channel, int note, int pressure)
        {
            Console.WriteLine("AfterTouch | channel {0} | note {1} | pressure {2}", channel, note, pressure);
        }

        public void ReceiveController(int channel, int controller, int value)
        {
            Console.WriteLine("Controller | channel {0} | controller {1} | value {2}", channel, controller, value);
        }

        public void ReceiveChannelPressure(int channel, int value)
        {
            Console.WriteLine("ChannelPressure | channel {0} | value {1}", channel, value);
        }

        public void ReceivePitchWheel(int channel, int controller, int value)
        {
            Console.WriteLine("PitchWheel | channel {0} | controller {1} | value {2}", channel, controller, value);
        }

        /// <summary>
        /// Raw byte messages are ignored here.
        /// </summary>
        public void ReceiveQuarterFrame(byte[] data)
        {
        }

        public void ReceiveRetransmit(byte[] data)
        {
        }

        public void ReceiveRealtimeSystemExclusive(byte[] data)
        {
        }

        public void ReceivePriroraSystemExclusive(byte[] data)
        {
        }

        public void ReceiveDawSystemExclusive(byte[] data)
        {
        }
    }
}
