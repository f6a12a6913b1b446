using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.MidiUtilsLib.MidiV2
{
    /// <summary>
    /// Provides functionality to translate MIDI 2.0 UMP packets into the MIDI V1 format. Like <see cref="UmpMidiParser"/>, where there is potential
    /// for error, failure is designed to be uninvasive/graceful.
    /// </summary>
    [PublicAPI]
    public class UmpMessageTranslator
    {
        #region Construction
        public UmpMessageTranslator() 
        { }
        #endregion
        #region Fields

        private static readonly SeverityTraceSource TheTraceSource = new SeverityTraceSource("UmpMessageTranslator", SourceLevels.Information);

        private readonly UmpSysExDataBytesReader mySysExDataBytesReader = new UmpSysExDataBytesReader();

        #endregion
        #region Methods

        /// <summary>
        /// Core function of this class. Uses the specialized <see cref="UmpSysExDataBytesReader"/> for reading sys. ex. messages.
        /// </summary>
        /// <param name="data">An array of raw 32-bit UMP data.</param>
        /// <param name="startIndex">An index into the <paramref name="data"/> where a message of message type <see cref="UmpMessageType"/> begins. </param>
        /// <param name="midiTimeStamp">MIDI timestamp, used for time-stamping the output MIDI packet.</param>
        /// <param name="midiPacket">The output MIDI packet in the old, non-MIDI-2 format.</param>
        /// <returns>The number of UMP words that were processed (should be at least 1). This is how much the calling function should advance its
        /// <paramref name="startIndex"/> iterator variable by.</returns>
        public int BuildNextMidiPacket([NotNull] int[] data, int startIndex, ulong midiTimeStamp, out MidiPacket midiPacket)
        {
            // BitConverter uses machine byte order, so the bytes are reversed when needed to put
            // the most significant byte first.
            byte[] bytes = BitConverter.GetBytes(data[startIndex]);

            if (MidiUtils.IsUmpLittleEndian)
                Array.Reverse(bytes);

            // The message type is the top nibble of the first byte. Example: first byte 0x30 gives
            // type 3, a system exclusive data message.
            UmpMessageType umpMessageType = (UmpMessageType)((bytes[0] & 0xf0) >> 4);

            // Looked up before the support check so that even unsupported messages return a length
            // the caller can skip by.
            int messageTypeWordCount = UmpMessageTypeEx.UmpWordLengthByMessageType[umpMessageType];

            if (!UmpMessageTypeEx.SupportedUmpMidiV1MessageTypes.Contains(umpMessageType))
            {
                TheTraceSource.TraceEvent(TraceEventType.Error,
                                              0,
                                              $"Expected UMP message type that encapsulates a MIDI 1.0 message, received {umpMessageType} instead, skipping message.");
                midiPacket = null;

                // Returns the full word count so that the caller moves past the whole unsupported
                // message.
                return messageTypeWordCount;
            }

            PriroraAssert.Assert(startIndex + messageTypeWordCount - 1 < data.Length);

            if (umpMessageType == UmpMessageType.SystemRealTimeAndSystemCommonMessage)
            {
                // Drops the type and group byte, leaving the status byte and two data bytes of the
                // MIDI 1.0 message.
                byte[] reorderedBytes = new byte[] { bytes[1], bytes[2], bytes[3] };
                midiPacket = new MidiPacket(midiTimeStamp, reorderedBytes);
                
                if (TheTraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    TheTraceSource.TraceEvent(TraceEventType.Verbose, 0, $"Received UMP '{umpMessageType.ToDescription()}' with bytes 0x{bytes[1]:x2}, 0x{bytes[2]:x2}, 0x{bytes[3]:x2}");
                }
            }
            else if (umpMessageType == UmpMessageType.MidiV1ChannelVoiceMessage)
            {
                byte[] reorderedBytes = new byte[] { bytes[1], bytes[2], bytes[3] };
                midiPacket = new MidiPacket(midiTimeStamp, reorderedBytes);

                if (TheTraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    TheTraceSource.TraceEvent(TraceEventType.Verbose, 0, $"Received UMP '{umpMessageType.ToDescription()}' with bytes 0x{bytes[1]:x2}, 0x{bytes[2]:x2}, 0x{bytes[3]:x2}");
                }
            }
            else if (umpMessageType == UmpMessageType.DataMessageIncludingSystemExclusive)
            {
                // Reads consecutive two-word packets until one carries a Complete, End or Invalid status.
                int sysExMessageWordIndex = startIndex;

                UmpSysExStatus umpSysExStatus = UmpSysExStatus.Start;

                LinkedList<byte> responseData = new LinkedList<byte>();

                bool messageIsTruncated = false;

                int sysExMessageByteLength = 0;

                while (umpSysExStatus != UmpSysExStatus.Invalid && umpSysExStatus != UmpSysExStatus.End && umpSysExStatus != UmpSysExStatus.Complete)
                {
                    // Stops before ReadUmpSysExDataBytes would read past the end of data, which
                    // needs two words.
                    if (sysExMessageWordIndex > data.Length - messageTypeWordCount)
                    {
                        // FAIL: not enough words remaining in data source for this to be the status of next sys. ex. UMP message.
                        messageIsTruncated = true;
                        break;
                    }

                    {
                        umpSysExStatus =
                            mySysExDataBytesReader.ReadUmpSysExDataBytes(data, sysExMessageWordIndex, out byte[] messageBytes);
                        
                        responseData.AddRange(messageBytes);

                        sysExMessageWordIndex += messageTypeWordCount;

                        // Despite its name, this counts words consumed, and it is the value
                        // returned to the caller.
                        sysExMessageByteLength += messageTypeWordCount;
                    }
                }

                if (messageIsTruncated)
                {
                    TheTraceSource.TraceEvent(TraceEventType.Error, 0,
                                                  string.Format("Ran out of data reading sequence of sys. ex. UMP data messages. " +
                                                                "sysExMessageWordIndex {0} > data.Length {1} - messageTypeWordCount {2}",
                                                                sysExMessageWordIndex, data.Length, messageTypeWordCount));

                    midiPacket = null;
                }
                else
                {
                    // Adds the MIDI 1.0 framing bytes F0 and F7, which the reader leaves out.
                    responseData.AddFirst((byte)0xf0);
                    responseData.AddLast((byte)0xf7);

                    // A count of 2 means only the added F0 and F7 bytes are present, with no
                    // payload.
                    if (responseData.Count <= 2)
                    {
                        TheTraceSource.TraceEvent(TraceEventType.Warning, 0, $"Received UMP sys. ex. message with no data bytes with status {umpSysExStatus}.");

                        midiPacket = null;
                    }
                    else
                    {
                        if (TheTraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                        {
                            TheTraceSource.TraceEvent(TraceEventType.Verbose, 0, $"Received UMP '{umpMessageType.ToDescription()}', with {sysExMessageByteLength} words, final status {umpSysExStatus}.");
                        }

                        midiPacket = new MidiPacket(midiTimeStamp, responseData.ToArray());
                    }
                }

                // Holds because the loop runs at least once unless the very first packet is
                // already out of range.
                PriroraAssert.Assert(sysExMessageByteLength >= messageTypeWordCount);

                // Even on truncation this returns the words consumed, so the caller advances
                // instead of looping on the same index.
                return sysExMessageByteLength;
            }
            else
            {
                TheTraceSource.TraceEvent(TraceEventType.Error, 0, $"Received an unexpected UMP MIDI Message type {umpMessageType}.");

                midiPacket = null;
            } 
            
            return messageTypeWordCount;
        }

        #endregion
    }
}
