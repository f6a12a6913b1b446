using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;

namespace RouterCard
{
    /// <summary>
    /// MIDI <see cref="OutputDriverBase"/> implementation for a Madi device I/O.
    /// </summary>
    sealed internal class FormTokenActivityService : OutputDriverBase
    {
        #region Fields

        private readonly DeviceIO deviceIO;
        private readonly MidiController midiController;
        private int daisyChainIndex;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="FormTokenActivityService"/> class.
        /// </summary>
        /// <param name="deviceIO">The device I/O.</param>
        /// <param name="midiController">The MIDI controller that sends the data.</param>
        /// <param name="trace">The trace.</param>
        public FormTokenActivityService(DeviceIO deviceIO, MidiController midiController, SeverityTraceSource trace)
            : base((int)deviceIO.NetIO.Index, trace)
        {
            this.deviceIO = deviceIO;
            this.midiController = midiController;
        }

        #endregion

        /// <summary>
        /// Gets the device I/O.
        /// </summary>
        /// <value>
        /// The device I/O.
        /// </value>
        public DeviceIO ReduceSymbol
        {
            get { return deviceIO; }
        }

        /// <summary>
        /// Gets or sets the daisy-chain index of this device.
        /// </summary>
        /// <value></value>
        internal int DaisyChainIndex
        {
            get { return daisyChainIndex; }
            // The daisy-chain index is sent with every message, so it must be set before the first
            // send; until then it is zero.
            set { daisyChainIndex = value; }
        }

        /// <summary>
        /// Sends the message to hardware.
        /// </summary>
        /// <param name="midiMessage">The midi message.</param>
        protected override void SendMessageToHardware(MidiMessage midiMessage)
        {
            // A null message is dropped silently, while a message with no data is dropped with a
            // warning trace.
            if (midiMessage == null)
                return;

            var data = midiMessage.Message;
            if (data == null)
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "SendMessageToHardware: empty message");
                return;
            }

            // Success is traced only after SendData returns, so an exception there leaves no trace
            // entry.
            midiController.SendData(data, DaisyChainIndex);
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", midiMessage);
        }
    }
}
