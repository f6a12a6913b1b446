namespace PRIRORA.SyncCard
{
    /// <summary>
    /// General Status Bits
    /// Per SYNSOF 236
    /// </summary>
    public static class GeneralStatus
    {
        /// <summary>
        /// Video detected
        /// </summary>
        public const byte VideoSyncsMask = 0x01;

        /// <summary>
        /// Genlock secure
        /// </summary>
        public const byte GenLockedMask = 0x02;

        /// <summary>
        /// Receiving MIDI timecode instructions
        /// </summary>
        public const byte RxingMidiMask = 0x04;

        /// <summary>
        /// Receiving MIDI Quarter Frame Timecode instructions
        /// </summary>
        public const byte RxingMidiQfTcMask = 0x08;

        /// <summary>
        /// Receiving Timecode
        /// </summary>
        public const byte RxingTcMask = 0x10;

        /// <summary>
        /// Receiving Incorrect Transmit request
        /// </summary>
        public const byte RxingIncDecTxMask = 0x20;

        /// <summary>
        /// Received Timecode on RS422 Port
        /// </summary>
        public const byte Rs422RxRxedMask = 0x40;
    }
}
