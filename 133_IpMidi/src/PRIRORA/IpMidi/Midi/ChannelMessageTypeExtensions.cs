/*
 * Extension methods on MidiMsgId that give its integer code, its encoded length and a display
 * name. Unsupported ids assert and return a fallback of -1 or "Unknown".
 */
using PRIRORA.UtilsLib;

namespace PRIRORA.IpMidi.Midi
{
    public static class ChannelMessageTypeExtensions
    {
        public static int MidiMsgCode(this MidiMsgId message)
        {
            // The enum value itself is the code that ChannelMessage ORs with the channel.
            return (int) message;
        }


        public static int Len(this MidiMsgId message)
        {
            // Lengths include the id-plus-channel byte and match the subclasses' encodings: NoteOn
            // packs three values and ChannelPressure two.
            switch (message)
            {
                case MidiMsgId.NoteOff:
                case MidiMsgId.NoteOn:
                case MidiMsgId.AfterTouch:
                case MidiMsgId.Controller:
                case MidiMsgId.PitchWheel:
                {
                    return 3;
                }
                case MidiMsgId.ProgramChange:
                case MidiMsgId.ChannelPressure:
                {
                    return 2;
                }
                // QuarterFrame, Sysex, SystemReset and any other id not listed above land here,
                // and callers get -1 if the assertion lets execution continue.
                default:
                {
                    PriroraAssert.Assert(false, "Unsupported MidiMsgId in MidiUtils.Len()");
                    return -1;
                }
            }
        }


        public static string Desc(this MidiMsgId message)
        {
            // Also names QuarterFrame, Sysex and SystemReset, so more ids have a name here than
            // have a length from Len.
            switch (message)
            {
                case MidiMsgId.NoteOff:
                {
                    return "NoteOff";
                }
                case MidiMsgId.NoteOn:
                {
                    return "NoteOn";
                }
                case MidiMsgId.AfterTouch:
                {
                    return "AfterTouch";
                }
                case MidiMsgId.Controller:
                {
                    return "Controller";
                }
                case MidiMsgId.ProgramChange:
                {
                    return "ProgramChange";
                }
                case MidiMsgId.PitchWheel:
                {
                    return "PitchWheel";
                }
                case MidiMsgId.ChannelPressure:
                {
                    return "ChannelPressure";
                }
                case MidiMsgId.QuarterFrame:
                {
                    return "QuarterFrame";
                }
                case MidiMsgId.Sysex:
                {
                    return "SysEx";
                }
                case MidiMsgId.SystemReset:
                {
                    return "SystemReset";
                }
                // Any other id, such as PriroraTxDelay, asserts and falls back to "Unknown".
                default:
                {
                    PriroraAssert.Assert(false, "Unsupported MidiMsgId in MidiUtils.Desc()");
                    return "Unknown";
                }
            }
        }
    }
}
