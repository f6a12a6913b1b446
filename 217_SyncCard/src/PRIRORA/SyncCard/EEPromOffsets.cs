using PRIRORA.NetworkTypes;

namespace PRIRORA.SyncCard
{
    /// <summary>
    /// EEPROM offsets into Sync Card EEPROM data (1024 bytes)
    /// (Per SYNSOFT 326)
    /// </summary>
    public static class EepromOffsets
    {
        #region Fields
        // GenLock properties
        /// <summary>
        /// General Standard (eg PAL, NTSC etc)
        /// Main Defs: GENSTDMAP
        /// </summary>
        public const byte GenStandard = 0x00;

        /// <summary>
        /// Master Type (eg RS422, MIDI, LTC etc)
        /// Main Defs: MTYPMAP
        /// </summary>
        public const byte MasterType = 0x01;

        /// <summary>
        /// Genlock reference
        /// Main Defs: GENREFMAP
        /// </summary>
        public const byte GenReference = 0x02;
        #endregion

        #region MIDI Properties
        /// <summary>
        /// MIDI Controller or Device
        /// Main Defs: MCODEVMAP
        /// </summary>
        public const byte MidiControllerOrDevice = 0x30;

        /// <summary>
        /// MIDI Time Code enable or disable
        /// Main Defs: MTCTLMAP
        /// </summary>
        public const byte MidiTimeCodeEnable = 0x31;

        /// <summary>
        /// MIDI locate or full position messages
        /// Main Defs: MTCPOSMAP
        /// </summary>
        public const byte MidiFullPosition = 0x32;
        #endregion
    }
}
