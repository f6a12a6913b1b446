using System;
using PRIRORA.Severity;

namespace PRIRORA.MidiUtilsLib
{
    /// <summary>
    ///     Receive MIDI data and decode.
    /// </summary>
    public class MidiReceiver
    {
        private readonly IMidiInterface m_MidiInterface;

        public MidiReceiver(IMidiInterface midiInterface)
        {
            m_MidiInterface = midiInterface;
        }

        private static readonly SeverityTraceSource ms_TS = new SeverityTraceSource("MidiReceiver");

        /// <summary>
        /// Extract the MIDI channel from a full MIDI status byte.
        /// </summary>
        /// <param name="status">The MIDI status byte, where status words are listed in MidiMsgISs.</param>
        /// <returns>The MIDI channel of the message.</returns>
        public static int GetMidiChannelFromStatus(int status)
        {
            return status & MidiMsgIdEx.MidiChannelMask;
        }

        /// <summary>
        /// Extract the message code from the status byte.  Do not extract the MIDI channel.
        /// </summary>
        /// <param name="status">The MIDI status byte</param>
        /// <returns>The MIDI status minus the MIDI Channel</returns>
        public static int GetMidiMessageCodeFromStatus(int status)
        {
            // System messages other than SysEx use the whole status byte as their code; masking would
            // turn them into 0xF0, which would be read as SysEx.
            if (status == (byte)MidiMsgId.QuarterFrame || status == (byte)MidiMsgId.SystemReset || status > (byte)MidiMsgId.Sysex)
            {
                return status;
            }
            return status & MidiMsgIdEx.MidiCommandMask;
        }

        /// <summary>
        /// Remove the status byte and the end of sysex byte if present
        /// </summary>
        /// <param name="packet">The incoming byte array</param>
        /// <param name="packetLength">The length of the incoming byte array</param>
        /// <returns></returns>
        public static byte[] GetDataFromMidiPacket(byte[] packet, int packetLength)
        {
            int dataStart = MidiMsgIdEx.DataStartIndex;
            // Max guards packets shorter than the data start, e.g. a lone status byte gives length
            // 0.
            int dataLength = Math.Max(packetLength - dataStart, 0);
            // if there is data and the first byte is sysex and the last byte is EOX, remove the last byte too.
            if (dataLength >= 1 && packet[0] == MidiMsgIdEx.SysexStatusByte && packet[packetLength - 1] == MidiMsgIdEx.EndOfSysexByte)
            {
                dataLength--;
            }
            var retVal = new byte[dataLength];
            // packetLength must not exceed packet.Length or Array.Copy throws.
            Array.Copy(packet, dataStart, retVal, 0, dataLength);
            return retVal;
        }

        /// <summary>
        /// Process received (i.e. Rx) MIDI message. Call this method with a full, isolated, single MIDI message.
        /// </summary>
        /// <param name="message">Byte array containing the MIDI message.</param>
        public void RxSingleMessage(byte[] message)
        {
            if (message.Length == 0)
            {
                // There is no data.
                return;
            }

            var statusByte = message[MidiMsgIdEx.StatusByteIndex];
            // Only a 0xF0 status is decoded as SysEx; other 0xFn statuses keep their full value.
            var msgId = (MidiMsgId)GetMidiMessageCodeFromStatus(statusByte); // strip off channel
            //check that there are enough bytes for the given message
            int len = MidiMsgIdEx.Len(msgId);
            // When Len returns -1 (SysEx or unknown) this check always passes; later indexing must
            // handle short messages on its own.
            if (message.Length < len)
            {
                ms_TS.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                 "Not enough bytes in message. Expected: {0} for MIDI command {1}. Actual: {2}", len,
                                 msgId.ToString(), message.Length);
                return;
            }
            ms_TS.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "midi rx: {0}", msgId);
            var channel = GetMidiChannelFromStatus(statusByte);

            switch (msgId)
            {
                case MidiMsgId.Invalid:
                    {
                        ms_TS.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Invalid MidiMsgId received");
                        break;
                    }
                case MidiMsgId.NoteOff:
                    {
                        var data1 = message[MidiMsgIdEx.DataStartIndex];
                        var data2 = message[MidiMsgIdEx.DataStartIndex + 1];

                        m_MidiInterface.ReceiveNoteOff(channel, data1, data2);
                        break;
                    }
                case MidiMsgId.NoteOn:
                    {
                        var data1 = message[MidiMsgIdEx.DataStartIndex];
                        var data2 = message[MidiMsgIdEx.DataStartIndex + 1];
                        m_MidiInterface.ReceiveNoteOn(channel, data1, data2);
                        break;
                    }
                case MidiMsgId.AfterTouch:
                    {
                        var data1 = message[MidiMsgIdEx.DataStartIndex];
                        var data2 = message[MidiMsgIdEx.DataStartIndex + 1];

                        m_MidiInterface.ReceiveAfterTouch(channel, data1, data2);
                        break;
                    }
                case MidiMsgId.Controller:
                    {
                        var data1 = message[MidiMsgIdEx.DataStartIndex];
                        var data2 = message[MidiMsgIdEx.DataStartIndex + 1];
                        m_MidiInterface.ReceiveController(channel, data1, data2);
                        break;
                    }
                case MidiMsgId.ProgramChange:
                    break;
                case MidiMsgId.ChannelPressure:
                    {
                        var data1 = message[MidiMsgIdEx.DataStartIndex];

                        m_MidiInterface.ReceiveChannelPressure(channel, data1);
                        break;
                    }
                case MidiMsgId.PitchWheel:
                    {
                        var pitchWheelLSB = message[MidiMsgIdEx.DataStartIndex];
                        var pitchWheelMSB = message[MidiMsgIdEx.DataStartIndex + 1];
                        // data1 = pitch wheel LSB value
                        // data2 = pitch wheel MSB value
                        m_MidiInterface.ReceivePitchWheel(channel, pitchWheelLSB, pitchWheelMSB);
                        break;
                    }
                case MidiMsgId.QuarterFrame:
                    {
                        // Passing len rather than message.Length limits the data to the single
                        // quarter-frame data byte and drops any trailing bytes.
                        m_MidiInterface.ReceiveQuarterFrame(GetDataFromMidiPacket(message, len));
                        break;
                    }
                case MidiMsgId.Sysex:
                    {
                        var rawData = GetDataFromMidiPacket(message, message.Length);
                        // A bare 0xF0 or 0xF0 0xF7 yields no data and is rejected here, before
                        // rawData[0] is read.
                        if (rawData.Length == 0)
                        {
                            ms_TS.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                             "Not enough bytes in message. SysEx message contains no data. Actual: {0}", message.Length);
                            break;
                        }
                        // Route by first data byte: realtime, own manufacturer ID, or anything else to the DAW.
                        if (rawData[0] == 0x7F)
                        {
                            m_MidiInterface.ReceiveRealtimeSystemExclusive(rawData);
                        }
                        else if (rawData[0] == 0x2B)
                        {
                            m_MidiInterface.ReceivePriroraSystemExclusive(rawData);
                        }
                        else
                        {
                            m_MidiInterface.ReceiveDawSystemExclusive(rawData);
                        }

                        break;
                    }
                case MidiMsgId.SystemReset:
                    break;
                case MidiMsgId.PriroraTxDelay:
                    {
                        ms_TS.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unexpected PriroraTxDelay message received.");
                        break;
                    }
                default:
                    {
                        ms_TS.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unknown MidiMsgId received: {0}.", msgId);
                        break;
                    }
            }
        }
    }
}
