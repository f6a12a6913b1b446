/*
 * Input side of an ipMIDI port, bound to a port number; each MidiMessage handed to RebuildOptions
 * is wrapped in MidiInputEventArgs and raised through the base OnGeneratedActivity.
 */
using PRIRORA.MidiIO;
using PRIRORA.MidiUtilsLib.MidiTimecode;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace PRIRORA.IpMidi.Drivers
{
    public class IpMidiInputDriver : InputDriverBase
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("IpMidiInputDriver");

        public IpMidiInputDriver(int portNumber)
            : base(portNumber, Trace)
        {
        }

        internal void RebuildOptions(MidiMessage midiMessage)
        {
            // Null is not accepted, since the event args are built from the message.
            PriroraAssert.Assert(midiMessage != null);
            OnGeneratedActivity(new MidiInputEventArgs(midiMessage));
        }
    }
}
