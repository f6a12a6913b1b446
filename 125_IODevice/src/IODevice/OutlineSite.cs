namespace PRIRORA.IODevice
{
    /// <summary>
    /// Contains the audio channels flags.
    /// </summary>
    public enum OutlineSite
    {
        /// <summary>
        /// 3F/2R
        /// </summary>
        _3F2R = 0, 

        /// <summary>
        /// 3F/4R
        /// </summary>
        _3F4R = 1, 

        /// <summary>
        /// Surround 2F/3R
        /// </summary>
        _2F3R = 2, 

        /// <summary>
        /// Surround 2F/4R
        /// </summary>
        _2F4R = 3, 

        /// <summary>
        /// 6 channels
        /// </summary>
        _6ch = 4
    }
}
