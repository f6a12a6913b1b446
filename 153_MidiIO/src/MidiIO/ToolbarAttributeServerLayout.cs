using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
namespace MidiIO
{
    /// <summary>
    /// Handles MIDI messages which are presented to as a byte stream
    /// (from, e.g., a COM port).
    /// </summary>
    public abstract class ToolbarAttributeServerLayout : SelectionStackServerLayout, IconAttributeServerLayout<NetworkEditorServerLayout>, TextFileDesignerServerLayout, FormSetServerLayout, PaneSettingsServerLayout<int>
    {
        protected readonly SeverityTraceSource traceTarget;
        private readonly PRIRORA.Severity.FunctionDesignerServerLayout.TextFileSettingsServerLayout _messageValidator;
        private readonly int _index;
        private byte[] _receivedData;
        private byte[] _lastMessage;
        private readonly object _syncObj = new object();

        protected ToolbarAttributeServerLayout(int index, SeverityTraceSource traceTarget)
        {
            _index = index;
            this.traceTarget = traceTarget;
            // Repeated error traces pass through this validator. When DisconnectAspect returns
            // true, the trace is skipped, so a noisy port cannot flood the log.
            _messageValidator = new PRIRORA.Severity.FunctionDesignerServerLayout.TextFileSettingsServerLayout(0.1, 1000, 0.5);
        }

        public event EventHandler<NetworkEditorServerLayout> pathCacheAndsyncObjectCache;
        
        protected void ReduceGroup(NetworkEditorServerLayout args)
        {
            var handler = pathCacheAndsyncObjectCache;
            if (handler != null)
                handler(this, args);
        }

        int PaneSettingsServerLayout<int>.Index
        {
            get { return _index; }
        }

        string FormSetServerLayout.JoinEditor
        {
            get { return "Input"; }
        }

        RoutingPoint FormSetServerLayout.DisableDevice
        {
            get { return RoutingPoint.InputA; }
        }
        #region Byte processing
        /// <summary>
        /// Can handle partial messages and running status.
        /// </summary>
        /// <param name="buffer">Byte buffer which contains arriving data.</param>
        /// <param name="length">
        /// Length of data in byte buffer. Buffer can contain more elements.
        /// </param>
        public void GenerateServer(byte[] buffer, int length)
        {
            // An empty or negative length returns at once. This keeps ChangeMenuItem from indexing
            // into a null or empty buffer.
            if (length <= 0)
                return;
            // Appending and parsing happen under one lock. Without it, concurrent calls could
            // interleave bytes from different chunks or lose the running-status state.
            lock (_syncObj)
            {
                // Append the arriving bytes to the buffered data.
                DisconnectConfig(buffer, length);

                // Separate buffer into MIDI messages and run the rest if there was
                // a partial message.
                ChangeMenuItem();
            }
        }
        /// <summary>
        /// Copies only the first length bytes of buffer. The caller may reuse or overfill its
        /// buffer after the call.
        /// </summary>
        private void DisconnectConfig(byte[] buffer, int length)
        {
            if (_receivedData == null)
            {
                _receivedData = new byte[length];
                Array.Copy(buffer, _receivedData, length);
            }
            else
            {
                var offset = _receivedData.Length;
                // Grows the buffer by length and appends after the old end. For example, 2
                // buffered bytes plus 3 new ones give 5 bytes.
                Array.Resize(ref _receivedData,
                    _receivedData.Length + length);
                Array.Copy(buffer, 0, _receivedData, offset,
                    length);
            }
        }

        /// <summary>
        /// Takes complete messages from the front of _receivedData until it empties, a partial
        /// message remains, or the data cannot be parsed. Precondition: _receivedData is non-null
        /// and non-empty.
        /// </summary>
        private void ChangeMenuItem()
        {
            while (true)
            {
                // Roughly based on:
                // http://processors.wiki.ti.com/index.php/Midi_Runningstatus
                // Running status can only be used if there is already
                // a MIDI message with a status byte stored outside the buffer.

                // Parse received bytes to possible messages
                byte commandLength;
                if (MidiMessage.IsValidStatusByte(_receivedData[0]))
                {
                    if (!MidiMessage.GetMessageLengthForCommand(_receivedData[0],
                        out commandLength))
                    {
                        traceTarget.TraceEvent(TraceEventType.Warning,
                            0, "ProcessBufferedData: Read unsupported status {0} from buffer",
                            _receivedData[0]);
                        // An unsupported status discards both the buffer and the running-status
                        // cache. Later bytes therefore have to begin with a new status byte.
                        _lastMessage = null;
                        _receivedData = null;
                        return;
                    }
                    // Handle special case where status coincides with "system reset"
                    // which has no data and therefore length 0.
                    if (commandLength == 0)
                    {
                        _lastMessage = null;
                        _receivedData = null;
                        return;
                    }
                    // If we don't have a full message we wait for more data
                    if (_receivedData.Length < commandLength) return;
                    // _lastMessage is kept even when BuildFromRawBytes fails. Its status byte is
                    // what running status reuses later.
                    _lastMessage = new byte[commandLength];
                    // Take message from front of buffer
                    Array.Copy(_receivedData, _lastMessage, commandLength);

                    var message = MidiMessage.BuildFromRawBytes(_lastMessage);
                    if (message == null)
                    {
                        if (!_messageValidator.DisconnectAspect())
                        {
                            traceTarget.TraceEvent(TraceEventType.Error,
                                0,
                                "ProcessBufferedData: Invalid MIDI data in buffer");
                        }
                    }
                    else
                    {
                        if (traceTarget.Switch.ShouldTrace(TraceEventType.Verbose))
                            traceTarget.TraceEvent(TraceEventType.Verbose,
                                0,
                                "ProcessBufferedData: Took MIDI message {0} from buffer",
                                message);
                        ReduceGroup(new NetworkEditorServerLayout(message));
                    }
                    // Check if we need to prepare for next iteration
                    if (_receivedData.Length <= commandLength)
                    {
                        _receivedData = null;
                        return;
                    }
                    // Shifts the unconsumed tail to the front. For example, 7 bytes with a 3-byte
                    // message leave 4 bytes for the next iteration.
                    var newLength = _receivedData.Length - commandLength;
                    var newBuffer = new byte[newLength];
                    Array.Copy(_receivedData, commandLength, newBuffer, 0,
                        newLength);
                    _receivedData = newBuffer;
                }
                // Byte is no message but we have a cache for running status
                // where we might find the rest.
                else if ((_lastMessage != null) && (_lastMessage.Length > 0))
                {
                        // First use the message information from the last message.
                    if (!MidiMessage.IsValidStatusByte(_lastMessage[0]))
                    {
                        if (!_messageValidator.DisconnectAspect())
                        {
                            traceTarget.TraceEvent(TraceEventType.Error,
                                0,
                                "ProcessBufferedData: Last MIDI message has no valid status.");
                        }
                        _receivedData = null;
                        return;
                    }
                    // Short version: If we don't have the information needed to
                    // correctly run status ignore the running status until we might
                    // have gotten valid data again.
                    if (!MidiMessage.GetMessageLengthForCommand(_lastMessage[0],
                        out commandLength))
                    {
                        if (!_messageValidator.DisconnectAspect())
                        {
                            traceTarget.TraceEvent(TraceEventType.Error,
                                0,
                                "ProcessBufferedData: Last MIDI message has unsupported status.");
                        }
                        _receivedData = null;
                        return;
                    }
                    // With running status the buffer holds only data bytes. A 3-byte command
                    // therefore needs 2 bytes here, and the cached status is prepended.
                    var additionalDataLength = (int) commandLength - 1;
                    // A status without data bytes cannot carry running status.
                    if (additionalDataLength <= 0)
                    {
                        _receivedData = null;
                        return;
                    }
                    // If we don't have a full message we wait for more data
                    if (_receivedData.Length < additionalDataLength) return;
                    var newLastDataBuffer = new byte[commandLength];
                    newLastDataBuffer[0] = _lastMessage[0];
                    // Take message data from front of buffer
                    Array.Copy(_receivedData, 0, newLastDataBuffer, 1,
                        additionalDataLength);
                    // Replacing _lastMessage with the rebuilt message keeps its status byte for
                    // the next running-status message.
                    _lastMessage = newLastDataBuffer;

                    var message = MidiMessage.BuildFromRawBytes(_lastMessage);
                    if (message == null)
                    {
                        if (!_messageValidator.DisconnectAspect())
                        {
                            traceTarget.TraceEvent(TraceEventType.Error,
                                0,
                                "ProcessBufferedData: Invalid MIDI data in buffer (using running status)");
                        }
                    }
                    else
                    {
                        if (traceTarget.Switch.ShouldTrace(TraceEventType.Verbose))
                            traceTarget.TraceEvent(TraceEventType.Verbose,
                                0,
                                "ProcessBufferedData: Took {0} from buffer (using running status)",
                                message);
                        ReduceGroup(new NetworkEditorServerLayout(message));
                    }
                    // Check if we need to prepare for next iteration
                    if (_receivedData.Length <= additionalDataLength)
                    {
                        _receivedData = null;
                        return;
                    }
                    // The next iteration starts after the data bytes consumed here. For example, 5
                    // bytes with 2 consumed leave 3.
                    var newLength = _receivedData.Length - additionalDataLength;
                    var newBuffer = new byte[newLength];
                    Array.Copy(_receivedData, additionalDataLength, newBuffer, 0,
                        newLength);
                    _receivedData = newBuffer;
                }
                else // No last message, can't check for running status
                {
                    if (!_messageValidator.DisconnectAspect())
                    {
                        traceTarget.TraceEvent(TraceEventType.Error,
                                0,
                                "ProcessBufferedData: No running status, discarding data.");
                    }
                    _receivedData = null;
                    return;
                }
            }
        }
        #endregion
    }
}
