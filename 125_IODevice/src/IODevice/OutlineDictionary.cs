namespace PRIRORA.IODevice
{
    /// <summary>
    /// The nos pixels flags.
    /// </summary>
    public enum OutlineDictionary
    {
        /// <summary>
        /// 44.1kHz
        /// </summary>
        N44_1 = 0, 

        /// <summary>
        /// 48kHz
        /// </summary>
        N48_0 = 1, 

        /// <summary>
        /// 88.2kHz
        /// </summary>
        N88_2 = 2, 

        /// <summary>
        /// 96kHz
        /// </summary>
        N96_0 = 3
    }
}
