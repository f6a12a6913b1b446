/*
 * Sends outgoing MIDI messages for one device IO to hardware through a MidiController. The
 * constructor passes the IO's domain index to the output driver base and keeps the descriptor and
 * controller. SendMessageToHardware, called by the base, drops null messages, warns on a null
 * payload, and otherwise forwards the bytes tagged with DaisyChainIndex.
 */
using System;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;


namespace RouterCard
{
    //------------------------------------------------------------------------------
    internal sealed class AssemblySerializerActivityQueue: OutputDriverBase
    {
        private readonly DeviceIO  _deviceIO;
        private readonly MidiController _portHandler;
        /// <summary>
        /// Daisy-chain position passed with every send; it stays 0 until DaisyChainIndex is
        /// assigned.
        /// </summary>
        private int _daisyChainPortIndex;

        //-------------------------------------------------------
        public AssemblySerializerActivityQueue(DeviceIO ioDescriptor,
                                MidiController connected, SeverityTraceSource trace ) : base((int) ((Domain) ioDescriptor.NetIO).Index, trace)
        {
            _deviceIO    = ioDescriptor;
            _portHandler = connected;
        }


        //-------------------------------------------------------
        public DeviceIO DeviceIO
        {
            get { return _deviceIO; }
        }

        //-------------------------------------------------------
        internal int DaisyChainIndex
        {
            get { return _daisyChainPortIndex;}
            set { _daisyChainPortIndex = value;}
        }


        //-------------------------------------------------------
        protected override void SendMessageToHardware(MidiMessage midiMessage)
        {
            // A null message is dropped without any trace, unlike a null payload below, which logs
            // a warning.
            if (midiMessage == null)
            {
                return;
            }

            var data = midiMessage.Message;

            if (data == null)
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "SendMessageToHardware: empty message");
                return;
            }
            _portHandler.SendData(data, DaisyChainIndex);

            // Logged only after SendData returns, so a send that throws leaves no verbose entry.
            Trace.TraceEvent(TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", midiMessage);
        }
    }
    //------------------------------------------------------------------------------
}
