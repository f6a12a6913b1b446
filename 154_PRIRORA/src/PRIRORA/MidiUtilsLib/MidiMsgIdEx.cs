using PRIRORA.Severity;

namespace PRIRORA.MidiUtilsLib
{
    /// <summary>
    ///     Corresponds to MidiMsgId enum, extended to use as ints if needed.
    /// </summary>
    public static class MidiMsgIdEx
    {
        public const int StatusByteIndex = 0;
        public const int DataStartIndex = 1;

        public const byte SysexStatusByte = 0XF0;
        public const byte EndOfSysexByte = 0XF7;

        public const byte MidiCommandMask = 0xF0;
        public const byte MidiChannelMask = 0x0F;

        private static readonly SeverityTraceSource ms_TS = new SeverityTraceSource("MidiMsgIdEx", System.Diagnostics.SourceLevels.Warning);

        /// <summary>
        ///     Integer representation of MidiMsgId.
        /// </summary>
        /// <param name="message">MidiMsgId to get int value.</param>
        /// <returns>MidiMsgId as integer.</returns>
        public static int MidiMsgCode(this MidiMsgId message)
        {
            return (int) message;
        }

        /// <summary>
        ///     Get a MidiMsgId from a MIDI sequence int.
        /// </summary>
        /// <param name="msgCode">MidiMsofCode.</param>
        /// <returns>MIDI msg id.</returns>
        public static MidiMsgId GetMidiMsgId(int msgCode)
        {
            // The low nibble holds the channel for channel messages; masking leaves the command,
            // e.g. 0x93 gives 0x90.
            var midiMsgCode = msgCode & MidiCommandMask; // clear off lower 4 bits (channel)
            MidiMsgId msgId;
            // Every 0xFn status is a system message whose low bits select the message, so the full
            // code is kept rather than the masked one.
            if (midiMsgCode == MidiMsgCode(MidiMsgId.Sysex))
            {
                // handle system exclusive code (lower four bits are set)
                msgId = (MidiMsgId) msgCode;
            }
            else
            {
                msgId = (MidiMsgId) midiMsgCode;
            }

            return msgId;
        }

        /// <summary>
        ///     Length of MIDI messages of specified type.
        /// </summary>
        /// <param name="message">MIDI message type.</param>
        /// <returns>Binary length of MIDI message. -1 if unknown (e.g. SysEx).</returns>
        public static int Len(this MidiMsgId message)
        {
            // Lengths are the full MIDI 1.0 wire length, status byte included. The receiver relies
            // on these to bounds-check data bytes.
            switch (message)
            {
                case MidiMsgId.NoteOff:
                case MidiMsgId.NoteOn:
                case MidiMsgId.AfterTouch:
                case MidiMsgId.Controller:
                case MidiMsgId.PitchWheel:
                    return 3;
                case MidiMsgId.ProgramChange:
                case MidiMsgId.ChannelPressure:
                case MidiMsgId.QuarterFrame:
                    return 2;
                case MidiMsgId.SystemReset:
                    return 1;
                case MidiMsgId.Sysex:
                    // A return of -1 means the length is variable or unknown; callers comparing
                    // against the message length must treat it as no minimum.
                    return -1;
                default:
                    ms_TS.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("Unsupported MidiMsgId {0} in MidiMsgIdEx.Len()", message));
                    return -1;
            }
        }

        /// <summary>
        ///     Description of MIDI message type.
        /// </summary>
        /// <param name="message">MIDI message type.</param>
        /// <returns>English description.</returns>
        public static string Desc(this MidiMsgId message)
        {
            switch (message)
            {
                case MidiMsgId.NoteOff:
                    return "NoteOff";
                case MidiMsgId.NoteOn:
                    return "NoteOn";
                case MidiMsgId.AfterTouch:
                    return "AfterTouch";
                case MidiMsgId.Controller:
                    return "Controller";
                case MidiMsgId.ProgramChange:
                    return "ProgramChange";
                case MidiMsgId.PitchWheel:
                    return "PitchWheel";
                case MidiMsgId.ChannelPressure:
                    return "ChannelPressure";
                case MidiMsgId.QuarterFrame:
                    return "QuarterFrame";
                case MidiMsgId.Sysex:
                    return "SysEx";
                case MidiMsgId.SystemReset:
                    return "SystemReset";
                default:
                    ms_TS.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("Unsupported MidiMsgId {0} in MidiMsgIdEx.Desc()", message));
                    return "Unknown";
            }
        }
    }
}
