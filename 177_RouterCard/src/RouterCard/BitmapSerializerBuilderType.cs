/*
 * Output driver that sends MIDI messages to hardware through a MidiController, passing each one
 * with a daisy-chain index that callers set through the internal property. The base class is built
 * with the Index of the device's NetIO, cast to Domain. A null message is dropped silently, and a
 * message whose payload is null is logged as a warning and dropped.
 */
namespace RouterCard
{
    using System.Diagnostics;

    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.MidiIO;
    using PRIRORA.NetworkTypes.MidiLib;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.IO;

    /// <summary>
    ///     Router card output object.
    /// </summary>
    internal sealed class BitmapSerializerBuilderType : OutputDriverBase
    {
        private readonly DeviceIO device;

        private readonly MidiController controller;

        /// <summary>
        /// Stays 0 until assigned and is passed unchanged to SendData for every message.
        /// </summary>
        private int daisyChainIndex;

        /// <summary>
        ///     Constructor.
        /// </summary>
        public BitmapSerializerBuilderType(
            DeviceIO device, 
            MidiController controller, 
            SeverityTraceSource trace)
            : base((int)((Domain)device.NetIO).Index, trace)
        {
            this.device = device;
            this.controller = controller;
        }

        public DeviceIO SortAssistant => this.device;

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
        ///     Send driver specific message.
        /// </summary>
        protected override void SendMessageToHardware(MidiMessage midiMessage)
        {
            if (midiMessage == null)
            {
                return;
            }

            var s = midiMessage.Message;
            if (s == null)
            {
                ((TraceSource)this.Trace).TraceEvent(TraceEventType.Warning, 0, "SendMessageToHardware: empty message");
                return;
            }

            // This runs only after both null checks pass, and the Verbose trace below is written
            // only if SendData returns without throwing.
            this.controller.SendData(s, this.DaisyChainIndex);

            ((TraceSource)this.Trace).TraceEvent(TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", midiMessage);
        }
    }
}
