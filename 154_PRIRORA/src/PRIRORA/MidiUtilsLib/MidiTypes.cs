namespace PRIRORA.MidiUtilsLib
{
    public enum MidiMsgId
    {
        Invalid = 0,
        NoteOff = 0x80,     // note msgs
        NoteOn = 0x90,
        AfterTouch = 0xA0,
        Controller = 0xB0,
        ProgramChange = 0xC0,
        ChannelPressure = 0xD0,
        PitchWheel = 0xE0, // pitch wheel msg
        /// <summary>
        /// System messages use the full status byte; channel messages above keep the channel in the
        /// low nibble as 0.
        /// </summary>
        QuarterFrame = 0xF1,
        Sysex = 0xF0,
        SystemReset = 0xFF,

        // PRIRORA-MIDI-port-reserved data types, not exactly MIDI spec
        PriroraTxDelay = 0xFFFF,
    }

    public enum MidiPortMode
    {
        None = 0,
        Daw = 0x1,
        Timecode = 0x2,
    }

}
