using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace AudioEngine
{
    /// <summary>
    /// This class delivers incoming MIDI data messages to their <see cref="MidiDataController"/> objects.
    /// 
    /// Inbound messages are filtered by <see cref="ShowTreeNode"/> which ensures that only messages from the active connection
    /// are delivered to the controllers.
    /// </summary>
    internal class ActivatorToken
    {
        /// <summary>
        /// Trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource SeverityTraceSource = new SeverityTraceSource("MidiDataPushHandler");

        /// <summary>
        /// Used to avoid log flooding.
        /// </summary>
        private readonly HotThrottler _errorPublisher = new HotThrottler(0.4, 2000u, 0.5);

        /// <summary>
        /// The <see cref="DspConnections"/> object from which messages are received and where the destination connections are located.
        /// </summary>
        private readonly DspConnections _connections;

        /// <summary>
        /// Array of <see cref="MidiDataController"/> objects to handle the MIDI data messages.
        /// </summary>
        private readonly MidiDataController[] _midiDataController;

        /// <summary>
        /// Copy area for <see cref="ShowTreeNode"/>.
        /// </summary>
        private readonly byte[] _tempData;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="connections">The <see cref="DspConnections"/> object.</param>
        /// <param name="midiDataController">The MIDI data controllers.</param>
        public ActivatorToken(DspConnections connections, MidiDataController[] midiDataController)
        {
            _connections = connections;
            _midiDataController = midiDataController;
            _tempData = new byte[256];
            // Subscribes to message 84 for every connection; filtering by source happens in
            // ShowTreeNode.
            _connections.CloneAssembly(84, ShowTreeNode);
        }

        /// <summary>
        /// Handles incoming MIDI data messages from all sources.  Those from the active connection are delivered to a controller, based on the connectorNum number.
        /// </summary>
        /// <param name="rxMessage">The inbound message.</param>
        private void ShowTreeNode(TemplateEditor rxMessage)
        {
            // Messages from inactive connections are dropped unread, so a standby DSP cannot
            // overwrite controller state.
            if (_connections.MessageSourceIsActiveConnection(rxMessage.CloneAssembly))
            {
                // The three header ints must be read in this order: connector, memory, payload
                // length.
                var connectorNum = rxMessage.OpenIcon();
                var memoryNum = rxMessage.OpenIcon();
                var messagePackLength = rxMessage.OpenIcon();
                // Out-of-range connectors are logged under the throttle and dropped rather than
                // thrown, so a bad stream cannot flood the log or stop message handling.
                if (connectorNum < 0 || connectorNum >= _midiDataController.Length)
                {
                    if (!_errorPublisher.ShouldThrottle())
                        SeverityTraceSource.TraceEvent(TraceEventType.Error, 0, string.Format("connectorNum out of range: {0}.", connectorNum));
                    return;
                }
                // The length is checked against the 256-byte copy area before reading, so
                // CloseReference cannot write past _tempData.
                if (messagePackLength < 0 || messagePackLength > _tempData.Length)
                {
                    if (!_errorPublisher.ShouldThrottle())
                        SeverityTraceSource.TraceEvent(TraceEventType.Error, 0, string.Format("messagePackLength out of range: {0}.", messagePackLength));
                    return;
                }
                // _tempData is reused for every message; the controller must consume or copy the
                // bytes before the next message arrives.
                rxMessage.CloseReference(messagePackLength, _tempData);
                var controller = _midiDataController[connectorNum];
                PriroraAssert.Assert(controller != null, "midiDataController != null");
                controller.ReceivedMidiData(memoryNum, messagePackLength, _tempData);
            }
        }
    }
}
