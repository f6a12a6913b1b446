namespace PRIRORA.IOCard.Adc
{
    /// <summary>
    /// Enumerated list of all user-facing parameters within an IOCard.
    /// </summary>
    internal enum ParameterId
    {
        /// <summary>
        /// Order is shared with the first two members of PathTokenRegistryTree.
        /// </summary>
        Gain,

        AchievedGain,

        HighSensitivity,

        PhantomPower,

        Attention,

        Pad,

        HpfIn,

        Limiter,

        GainOffset,

        AchievedGainOffset
    }
}
