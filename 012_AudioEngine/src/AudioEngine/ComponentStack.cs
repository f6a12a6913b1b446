namespace AudioEngine
{
    using System.Diagnostics;

    using PRIRORA.AudioEngineLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// This class handles Midi data messages that are pushed to this PC from the DSP.
    /// </summary>
    internal class ComponentStack
    {
        #region Private Static Readonly Fields

        static readonly SeverityTraceSource Log = new SeverityTraceSource("MidiDataPushHandler");

        #endregion

        #region Fields

        /// <summary>
        /// Handles errors that could repeat many times a second.
        /// </summary>
        readonly HotThrottler errorThrottler;

        readonly MidiDataController[] midiDataControllers;

        readonly DspConnections dspConnections;

        readonly byte[] buffer;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentStack"/> class.
        /// </summary>
        public ComponentStack(DspConnections dspConnections, MidiDataController[] midiDataControllers)
        {
            // Limits logging of errors that can repeat many times a second.
            this.errorThrottler = new HotThrottler(0.4, 2000, 0.5);
            this.dspConnections = dspConnections;
            this.midiDataControllers = midiDataControllers;
            // A shared 256-byte buffer is reused for every message, so each controller gets data
            // that the next message overwrites.
            this.buffer = new byte[256];

            // Registers OnMidiData for incoming message type 84.
            this.dspConnections.CheckGroup(84, this.OnMidiData);
        }

        #endregion

        #region Methods

        void OnMidiData(TemplateSet message)
        {
            // ignore it if we're not the active connection (i.e. if we're running redundancy and it's from the non-active DSP)
            if (!this.dspConnections.MessageSourceIsActiveConnection(message.OpenAction))
            {
                return;
            }

            // The three fields must be read in this order: connector, offset, then length.
            int connectorNum = message.HideTemplate();
            int dataOffset = message.HideTemplate();
            int dataLength = message.HideTemplate();

            // A connector number past the controller array is logged under throttling and the
            // message is dropped.
            if (connectorNum >= this.midiDataControllers.Length)
            {
                if (!this.errorThrottler.ShouldThrottle())
                {
                    Log.TraceEvent(TraceEventType.Error, 0, string.Format("connectorNum out of range: {0}.", connectorNum));
                }

                return;
            }

            // don't need to check [numItems] or [dataToRead] because that should have been checked by MessageDispatcher already
            message.ExtractDomain(dataLength, this.buffer);
            MidiDataController midiDataController = this.midiDataControllers[connectorNum];
            PriroraAssert.Assert(midiDataController != null, "midiDataController != null");
            midiDataController.ReceivedMidiData(dataOffset, dataLength, this.buffer);
        }
        #endregion
    }
}
