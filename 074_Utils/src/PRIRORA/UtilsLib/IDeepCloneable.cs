namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Supports deep copies.
    /// </summary>
    public interface IDeepCloneable
    {
        /// <summary>
        /// Creates a prototypical clone of this instance.
        /// </summary>
        /// <returns>A clone of this instance.</returns>
        object DeepClone();
    }
}
