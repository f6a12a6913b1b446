namespace PRIRORA.IODevice
{
    /// <summary>
    /// Interface for labelled components that have indexes.
    /// </summary>
    /// <remarks>
    /// Existing drivers were not named properly; this interface is to support existing host drivers
    /// that do not use the preferred shortened labels.  Can use this to circumvent default long names.
    /// </remarks>
    public interface ILabelsComponents
    {
        /// <summary>
        /// Get the (long) title of the component at the given index.
        /// </summary>
        /// <param name="component">Component/index</param>
        /// <returns>Label</returns>
        string GetTitle( int component );

        /// <summary>
        /// Get the short label for this group member
        /// </summary>
        /// <param name="component">Component/index</param>
        /// <returns>Label</returns>
        string GetShortLabel( int component );
    }
}
