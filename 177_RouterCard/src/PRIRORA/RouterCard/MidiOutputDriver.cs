namespace PRIRORA.RouterCard
{
    using System.Diagnostics;

    using PRIRORA.IODevice;
    using PRIRORA.MidiIO;
    using PRIRORA.NetworkTypes.MidiLib;
    using PRIRORA.Severity;
    using PRIRORA.TalbeVik.IO;

    /// <summary>
    /// Driver for the MIDI output of a device I/O.
    /// </summary>
    internal sealed class MidiOutputDriver :
        OutputDriverBase
    {
        /// <summary>
        /// The device I/O at the router connector.
        /// </summary>
        private readonly DeviceIO deviceIO;

        /// <summary>
        /// The interface for sending data to the timing node.
        /// </summary>
        private readonly MidiController controller;

        /// <summary>
        /// The daisy-chain position of the timing node.
        /// </summary>
        private int daisyChainIndex;

        /// <summary>
        /// Initialises a new instance of the <see cref="MidiOutputDriver"/> class.
        /// </summary>
        /// <param name="deviceIO">The device I/O for the driver.</param>
        /// <param name="controller">The MIDI controller.</param>
        /// <param name="trace">The trace source.</param>
        public MidiOutputDriver(
            DeviceIO deviceIO,
            MidiController controller,
            SeverityTraceSource trace)
        : base((int)deviceIO.NetIO.Index, trace)
        {
            this.deviceIO = deviceIO;
            this.controller = controller;
        }

        /// <summary>
        /// Gets the device I/O at the rack connector.
        /// </summary>
        public DeviceIO DeviceIO
        {
            get { return this.deviceIO; }
        }

        /// <summary>
        /// Gets or sets the daisy-chain position of the timing node;
        /// use -1 to broadcast to all nodes.
        /// </summary>
        internal int DaisyChainIndex
        {
            get { return this.daisyChainIndex; }
            set { this.daisyChainIndex = value; }
        }

        /// <summary>
        /// Processes the outgoing MIDI messages.
        /// </summary>
        /// <param name="midiMessage">
        /// The message to transmit to hardware.
        /// </param>
        protected override void
            SendMessageToHardware(MidiMessage midiMessage)
        {
            // A null message is dropped without a trace; a message with no bytes is dropped with a
            // warning.
            if (midiMessage == null)
            {
                return;
            }

            byte[] messageBytes = midiMessage.Message;
            if (messageBytes == null)
            {
                this.Trace.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "SendMessageToHardware: empty message");
                return;
            }

            // The current daisy-chain index is read when each message is sent, so a change affects
            // the next send.
            this.controller.SendData(
                messageBytes,
                this.DaisyChainIndex);

            this.Trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "SendMessageToHardware: sent {0}",
                midiMessage);
        }
    }
}
