namespace PRIRORA.SyncCard
{
    /// <summary>
    /// Generic commands that are passed to the timecode generator or RS-422 controller
    /// </summary>
    /// <remarks>
    /// Mostly used to send the Generic Command message, but can also request optional GPI outputs with these codes
    /// See SyncCardDriver.RequestOptionalGpiOutput() for details
    /// </remarks>
    public enum GenericCommands : byte
    {
        /// <summary>
        /// Stop
        /// </summary>
        Stop = 0x01,

        /// <summary>
        /// Pause
        /// </summary>
        Pause = 0x02,

        /// <summary>
        /// Play
        /// </summary>
        Play = 0x03,

        /// <summary>
        /// Reverse Play
        /// </summary>
        RvsPlay = 0x04,

        /// <summary>
        /// Fast Forward
        /// </summary>
        FastFwd = 0x05,
        /// <summary>
        /// Fast Reverse
        /// </summary>
        FastReverse = 0x06,

        /// <summary>
        /// Progressive Play - Ignored by Sync Card
        /// </summary>
        ProgPlay = 0x07,

        /// <summary>
        /// Jog - Ignored by Sync Card
        /// </summary>
        Jog = 0x08,

        /// <summary>
        /// Shuttle - Ignored by Sync Card
        /// </summary>
        Shuttle = 0x09,

        /// <summary>
        /// Variplay - Ignored by Sync Card
        /// </summary>
        Variplay = 0x0A,

        /// <summary>
        /// Locate
        /// </summary>
        Locate = 0x0B,

        /// <summary>
        /// Set Offset - Ignored by Sync Card.  Use SetOffsetTimecode
        /// </summary>
        SetOffset = 0x0C,

        /// <summary>
        /// Chase On
        /// </summary>
        ChaseOn = 0x0E,

        /// <summary>
        /// Unlace
        /// </summary>
        Unlace = 0x0F,

        /// <summary>
        /// Eject
        /// </summary>
        Eject = 0x10,

        /// <summary>
        /// Record On
        /// </summary>
        RecordOn = 0x11,

        /// <summary>
        /// Edit On
        /// </summary>
        EditOn = 0x12,

        /// <summary>
        /// Edit Off
        /// </summary>
        EditOff = 0x13,

        /// <summary>
        /// Autorecord
        /// </summary>
        AutoRecord = 0x14,

        /// <summary>
        /// Rehearse
        /// </summary>
        Rehearse = 0x15,

        /// <summary>
        /// Review
        /// </summary>
        Review = 0x16,

        /// <summary>
        /// Recording Preset (CTL)
        /// </summary>
        RecPreset = 0x17

    }
}
