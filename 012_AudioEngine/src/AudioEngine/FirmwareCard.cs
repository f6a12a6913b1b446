namespace AudioEngine
{
    /// <summary>
    /// Allows the client to nominate a firmware card to update.
    /// </summary>
    internal enum FirmwareCard
    {
        /// <summary>
        /// These numbers are sent to the DSP in the update command, so they must not change.
        /// </summary>
        Card041 = 0,
        Card023SlotA = 1,
        Card023SlotB = 2,
        Card053SlotA = 3,
        Card053SlotB = 4
    }
}
