namespace PRIRORA.IODevice
{
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Represents a set of arguments for the configuration of a 
    /// connection of a <see cref="TreeNodeDictionary"/>.
    /// </summary>
    public interface VectorResolver
    {
        /// <summary>
        /// Gets the <see cref="ClientTypeAspectToken"/> of this <see cref="VectorResolver"/>.
        /// </summary>
        ClientTypeAspectToken Services { get; }
    }
}
