namespace PRIRORA.IOCard
{
    /// <summary>
    /// Enumerated list of all user-facing parameters within a gain converter.
    /// </summary>
    internal enum PathTokenRegistryTree
    {
        /// <summary>
        /// Keys of the converter parameter maps; both must be present for the gain lookups.
        /// </summary>
        Gain,

        AchievedGain
    }
}
