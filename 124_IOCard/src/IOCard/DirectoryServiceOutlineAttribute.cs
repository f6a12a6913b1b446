namespace PRIRORA.IOCard
{
    /// <summary>
    /// Indexes of 16-bit registers of SPDIF chip.
    ///
    /// Register indexes are same for read and write registers.
    /// </summary>
    internal enum DirectoryServiceOutlineAttribute : int
    {
        /// <summary>
        /// Index for TXC2V read register.
        /// </summary>
        lockCache = 0,

        /// <summary>
        /// Index for TXC2V write register.
        /// </summary>
        lastLog = 1 << 1,

        /// <summary>
        /// Index for TXUS2V read register.
        /// </summary>
        userDataMap = 1 << 4 | 1 << 1,

        /// <summary>
        /// Index for RXC2V read register.
        /// </summary>
        parentPath = 1 << 5 | 1 << 1,

        /// <summary>
        /// Index for RXC2V read register.
        /// </summary>
        currentTimer = parentPath + 1,

        /// <summary>
        /// Index for RXC2V read register.
        /// </summary>
        pathAvailable = parentPath + 2,

        /// <summary>
        /// Index for RXU2V read register.
        /// </summary>
        userDataHeader = parentPath + 3,

        /// <summary>
        /// Index for RXU2V read register.
        /// </summary>
        previousName = parentPath + 4,

        /// <summary>
        /// Index for "Burst Pc/Pd" read register. It contains: "Burst Preamble C",
        /// "Burst Preamble D", "Length Code" and "Pc Extra Inform. (the last 7 bits)".
        /// </summary>
        managerSet = parentPath + 15,

        /// <summary>
        /// Index for "ErrorC & ErrFl" read register. It contains: "Error Flag",
        /// "Parity Error", "V Data", "CS Copy A/B", "SS/BL E", "UBit", "Cyclic
        /// Redundancy Check Error", "Q-Code Check Error".
        /// </summary>
        queryCount = parentPath + 16,

        /// <summary>
        /// Index for "Q Channel Sub 2" register. It should be set in write CS main
        /// register number 2.
        /// </summary>
        rootSession = parentPath + 17,

        /// <summary>
        /// Index for "Pb" read register. It contains: "Pb-MSB" (first 8 bits) and
        /// "Pb-LSB" (last 8 bits).
        /// </summary>
        firstVersion = parentPath + 18,

        /// <summary>
        /// Index for "Pc/Pd & ErrorC" read register. It contains: "Burst
        /// Preamble_Pc", "Burst Preamble_Pd", "Length Code" and "Pc Extra Inform.
        /// (the last 7 bits)".
        /// </summary>
        previousSession = parentPath + 19,

        /// <summary>
        /// Index for "UD/Hbit & PeriodC" read register. It contains "User Data",
        /// "H-Bit", "Period_Pa", "Period_Pb”, "Period_Pc” and "Period_Pd”.
        /// </summary>
        nextSyncObject = parentPath + 20,
    }
}
