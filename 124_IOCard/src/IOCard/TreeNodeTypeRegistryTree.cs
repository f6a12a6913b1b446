namespace PRIRORA.IOCard
{
    /// <summary>
    /// Enumerated list of all user-facing parameters within a CardRegistryTree.
    /// </summary>
    internal enum TreeNodeTypeRegistryTree
    {
        /// <summary>
        /// Values are explicit and have gaps, so they must not be reordered or renumbered.
        /// </summary>
        Gain = 0,
        AchievedGain = 2,
        HighSensitivity = 18,
        PhantomPower = 34,
        Attention = 35,
        Pad = 36,
        HpfIn = 37,
        Limiter = 38,
        GainOffset = 49,
        AchievedGainOffset = 50,
        Parameter51 = 51,
        Parameter52 = 52,
        Parameter53 = 53,
        Parameter54 = 54
    }
}
