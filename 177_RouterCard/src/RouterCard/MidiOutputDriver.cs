/*
 * Sends MIDI messages to hardware for one device IO. The base driver is keyed by the index of the
 * device's network IO domain. Each message's raw bytes go to the MIDI controller passed to the
 * constructor, addressed by DaisyChainIndex. That index is zero until it is set, so it should be
 * assigned before messages flow.
 */
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
namespace RouterCard
{
    sealed class MidiOutputDriver : OutputDriverBase
    {
        private readonly DeviceIO deviceIO;
        private readonly MidiController midiController;

        private int daisyChainIndex;

        public MidiOutputDriver(DeviceIO deviceIO, MidiController midiController, SeverityTraceSource trace) :
            base((int)((Domain)deviceIO.NetIO).Index, trace)
        {
            this.deviceIO = deviceIO;
            this.midiController = midiController;
        }

        public DeviceIO DeviceIO
        {
            get { return deviceIO; }
        }

        /// <summary>
        /// Gets or sets the daisy chain index associated with this driver.
        /// </summary>
        internal int DaisyChainIndex
        {
            get { return daisyChainIndex; }
            set { daisyChainIndex = value; }
        }

        /// <summary>
        /// Sends the midi message to the hardware.
        /// </summary>
        /// <param name="midiMessage">The midi message.</param>
        protected override void SendMessageToHardware(MidiMessage midiMessage)
        {
            // A null message is dropped without a trace, while a message with no byte buffer is
            // dropped with a warning trace.
            if (midiMessage == null)
                return;

            var buffer = midiMessage.Message;
            if (buffer == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "SendMessageToHardware: empty message");
                return;
            }

            midiController.SendData(buffer, DaisyChainIndex);

            Trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", midiMessage);
        }
    }
}
