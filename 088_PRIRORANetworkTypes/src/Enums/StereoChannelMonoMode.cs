namespace PRIRORA.NetworkTypes.Enums
{
    /// <summary>
    /// Defines mono modes available on an Oracle stereo channel
    /// </summary>
    public enum StereoChannelMonoMode
    {
        /// <summary>
        /// MonoOff is zero, so a stereo channel is not mono by default.
        /// </summary>
        MonoOff = 0,
        MonoLeft = 1,
        MonoRight = 2,
        MonoLeftAndRight = 3,
        LeftRightReverse = 4
    }
}
