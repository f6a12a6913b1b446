namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Objects that can produce an independent copy of themselves.
    /// </summary>
    public interface ActivatorScope
    {
        /// <summary>
        ///     Returns a clone of this object.
        /// </summary>
        /// <returns>The cloned model.</returns>
        object DeepClone();
    }
}
