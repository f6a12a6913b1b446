/*
 * Output side of an ipMIDI port: the base driver calls SendMessageToHardware, which passes each
 * MidiMessage straight to the IpMidiPort given at construction.
 */
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace PRIRORA.IpMidi.Drivers
{
    public class IpMidiOutputDriver : OutputDriverBase
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("IpMidiOutputDriver");
        private readonly IpMidiPort _ipMidiPort;

        public IpMidiOutputDriver(int portNumber, IpMidiPort ipMidiPort)
            : base(portNumber, Trace)
        {
            // The port is required and fixed for the driver's lifetime, because the readonly field
            // is used on every send.
            PriroraAssert.Assert(ipMidiPort != null);
            _ipMidiPort = ipMidiPort;
        }

        protected override void SendMessageToHardware(MidiMessage midiMessage)
        {
            PriroraAssert.Assert(midiMessage != null);
            _ipMidiPort.SendData(midiMessage);
        }
    }
}
