namespace PRIRORA.IOCard
{
    /// <summary>
    /// Selects one out of two possible sources.
    /// </summary>
    public enum AspectCollectionRegistryTree
    {
        /// <summary>
        /// Two-source selector; First is the default value 0.
        /// </summary>
        First,
        Second
    }
}
