/*
 * Sends MIDI message bytes for one device IO through a shared MidiController, addressing the unit
 * by DaisyChainIndex.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.MidiIO;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.TalbeVik.IO;

namespace RouterCard
{
    
    internal sealed class MidiOutputDriver : OutputDriverBase
    {
        private readonly DeviceIO deviceIO;
        private readonly MidiController midiController;
        /// <summary>
        /// Stays 0 until set, so messages go to chain position 0 by default.
        /// </summary>
        private int daisyChainIndex;

        public MidiOutputDriver(DeviceIO deviceIO, MidiController midiController, SeverityTraceSource trace)
            : base((int)deviceIO.NetIO.Index, trace)
        {
            this.deviceIO = deviceIO;
            this.midiController = midiController;
        }
        public DeviceIO DeviceIO
        {
            get { return deviceIO; }
        }

        internal int DaisyChainIndex
        {
            get { return daisyChainIndex; }
            set { daisyChainIndex = value; }
        }

        /// <summary>
        /// A null message is dropped without logging, while a message with null bytes logs a
        /// warning and is not sent. A verbose trace follows only after SendData returns.
        /// </summary>
        protected override void SendMessageToHardware(MidiMessage midiMessage)
        {
            if (midiMessage == null) return;
            byte[] message = midiMessage.Message;
            if (message == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "SendMessageToHardware: empty message");
                return;
            }
            midiController.SendData(message, DaisyChainIndex);
            Trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", midiMessage);
        }
    }
}
