/*
 * Lists the sixteen MIDI 2.0 Universal MIDI Packet message types, one per four-bit value from 0 to
 * 15, each with a readable Description attribute. It also lists the status values of a SysEx
 * packet.
 */
namespace PRIRORA.MidiUtilsLib.MidiV2
{
    using System.ComponentModel;

    public enum UmpMessageType
    {
        [Description("Utility Message")]
        UtilityMessage = 0,

        [Description("System Real Time and System Common Message (except System Exclusive)")]
        SystemRealTimeAndSystemCommonMessage = 1,

        [Description("MIDI 1.0 Channel Voice Message")]
        MidiV1ChannelVoiceMessage = 2,

        [Description("Data Message (including System Exclusive)")]
        DataMessageIncludingSystemExclusive = 3,

        [Description("MIDI 2.0 Channel Voice Message")]
        MidiV2ChannelVoiceMessage = 4,

        [Description("Data Message")]
        DataMessage = 5,

        /// <summary>
        /// Values 6 to 15 have no defined format; they are kept so that every four-bit type maps to
        /// a member.
        /// </summary>
        [Description("[0x6] Reserved for future definition by MMA/AMEI Message")]
        Reserved1 = 6,

        [Description("[0x7] Reserved for future definition by MMA/AMEI Message")]
        Reserved2 = 7,

        [Description("[0x8] Reserved for future definition by MMA/AMEI Message")]
        Reserved3 = 8,

        [Description("[0x9] Reserved for future definition by MMA/AMEI Message")]
        Reserved4 = 9,

        [Description("[0xA] Reserved for future definition by MMA/AMEI Message")]
        Reserved5 = 10,

        [Description("[0xB] Reserved for future definition by MMA/AMEI Message")]
        Reserved6 = 11,

        [Description("[0xC] Reserved for future definition by MMA/AMEI Message")]
        Reserved7 = 12,

        [Description("[0xD] Reserved for future definition by MMA/AMEI Message")]
        Reserved8 = 13,

        [Description("[0xE] Reserved for future definition by MMA/AMEI Message")]
        Reserved9 = 14,

        [Description("[0xF] Reserved for future definition by MMA/AMEI Message")]
        Reserved10 = 15,
    }

    /// <summary>
    /// Status nibble of a SysEx data packet: Complete means the message fits in one packet, while
    /// Start, Continue and End mark the pieces of a longer one.
    /// </summary>
    public enum UmpSysExStatus
    {
        Complete = 0x0,
        Start = 0x1,
        Continue = 0x2,
        End = 0x3,
        // Not a packet status: ReadUmpSysExDataBytes passes other nibbles through as their number.
        Invalid = -1
    }
}
