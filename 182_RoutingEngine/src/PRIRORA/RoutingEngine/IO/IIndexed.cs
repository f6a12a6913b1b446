namespace PRIRORA.RoutingEngine.IO
{
    /// <summary>
    /// Denotes an implementing type has an index.
    /// </summary>
    /// <typeparam name="TIndex">Type of the index.</typeparam>
    public interface IIndexed<out TIndex>
    {
        /// <summary>
        /// Gets an index.
        /// </summary>
        TIndex Index { get; }
    }
}
