/*
 * Sends MIDI messages to hardware through a MidiController, addressed by a daisy-chain index. The
 * base class receives the port's Quote.Index as an int. FindMemory forwards each message's bytes
 * to SendData with the current DaisyChainIndex and then traces the message.
 */
using System;
using System.Diagnostics;
using PRIRORA.IODevice;
using MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.TalbeVik.IO;
using PRIRORA.Severity;

namespace RouterCard
{
	#region MethodListServerLayout

	internal sealed class MethodListServerLayout : LineDesignerServerLayout
	{
        private readonly MenuContextServerLayout port;
        private readonly MidiController midiController;
        /// <summary>
        /// Starts at 0 until it is set. It is read at each send, so a change applies to the next
        /// message.
        /// </summary>
        private int daisyChainIndex;
   
        public MethodListServerLayout(MenuContextServerLayout port, MidiController midiController, SeverityTraceSource trace)
            : base((int)port.Quote.Index, trace)
        {
            this.port = port;
            this.midiController = midiController;
        }

        public MenuContextServerLayout SelectCondition
        {
            get { return port; }
        }

        internal int DaisyChainIndex
        {
            get { return daisyChainIndex; }
            set { daisyChainIndex = value; }
        }

        protected override void FindMemory(MidiMessage message)
        {
            // A null message is dropped without any trace, while a message with null bytes logs a
            // warning.
            if (message == null)
                return;

            byte[] data = message.Message;

            if (data == null)
            {
                rootTimer.TraceEvent(TraceEventType.Warning, 0, "SendMessageToHardware: empty message");
                return;
            }

            midiController.SendData(data, DaisyChainIndex);
            rootTimer.TraceEvent(TraceEventType.Information, 0, "SendMessageToHardware: sent {0}", message);
        }
	}

    #endregion
}
