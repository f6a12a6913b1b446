using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
    /// <summary>
    /// Supported firmware update applications.
    /// </summary>
    internal enum FirmwareUpdateApplication
    {
        /// <summary>
        /// Update of 041 card firmware.
        /// </summary>
        Card041 = 0,

        /// <summary>
        /// Update of 023 card firmware at slot A.
        /// </summary>
        Card023SlotA = 1,

        /// <summary>
        /// Update of 023 card firmware at slot B.
        /// </summary>
        Card023SlotB = 2,

        /// <summary>
        /// Update of 053 card firmware at slot A.
        /// </summary>
        Card053SlotA = 3,

        /// <summary>
        /// Update of 053 card firmware at slot B.
        /// </summary>
        Card053SlotB = 4
    }
}
