namespace PRIRORA.IODevice
{
    /// <summary>
    /// Frame rates for streaming
    /// </summary>
    public enum FrameRate
    {
        /// <summary>
        /// 44.1kHz
        /// </summary>
        _44100 = 44100,

        /// <summary>
        /// 48kHz
        /// </summary>
        _48000 = 48000,

        /// <summary>
        /// 88.2kHz
        /// </summary>
        _88200 = 88200,

        /// <summary>
        /// 96kHz
        /// </summary>
        _96000 = 96000,

        /// <summary>
        /// 176.4kHz
        /// </summary>
        _176400 = 176400,

        /// <summary>
        /// 192kHz
        /// </summary>
        _192000 = 192000
    }
}
