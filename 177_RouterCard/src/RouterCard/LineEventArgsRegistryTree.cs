/*
 * Sends MIDI messages to hardware through a MidiController, addressing the daisy-chained device
 * chosen by DaisyChainIndex. The base class receives the port's domain index and the trace source.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.IODevice;
using PRIRORA.TalbeVik.IO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.SolraLor.Domains;
using MidiIO;

namespace RouterCard
{
    internal sealed class LineEventArgsRegistryTree : BitmapTableRegistryTree
    {
        private readonly PaneContextRegistryTree port;

        private readonly MidiController midiController;

        private int daisyChainIndex;

        /// <summary>
        /// The port's DeleteProcessAndTestStream must be a Domain, because it is cast directly to
        /// read the Index passed to the base constructor.
        /// </summary>
        public LineEventArgsRegistryTree(PaneContextRegistryTree port, MidiController midiController, SeverityTraceSource trace)
            : base((int)((Domain)port.DeleteProcessAndTestStream).Index, trace)
        {
            this.port = port;
            this.midiController = midiController;
        }

        public PaneContextRegistryTree PrintDeployment
        {
            get
            {
                return this.port;
            }
        }

        /// <summary>
        /// Read on every send, so changing it redirects later messages; it defaults to zero.
        /// </summary>
        internal int DaisyChainIndex
        {
            get
            {
                return this.daisyChainIndex;
            }

            set
            {
                this.daisyChainIndex = value;
            }
        }

        /// <summary>
        /// A null message is dropped silently, while a message with no payload is logged as a
        /// warning and not sent.
        /// </summary>
        protected override void UpdateControl(MidiMessage message)
        {
            if (message == null)
            {
                return;
            }

            var data = message.Message;
            
            if (data == null)
            {
                this.filterHandle.TraceEvent(TraceEventType.Warning, 0, "SendMessageToHardware: empty message");
            
                return;
            }

            this.midiController.SendData(data, this.DaisyChainIndex);

            this.filterHandle.TraceEvent(TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", message);
        }
    }
}
