namespace PRIRORA.NetworkTypes.DirectData
{
    /// <summary>
    /// Describes the manner in which a request is made for the current modification status of each project item.
    /// </summary>
    public enum ItemsGetMode
    {
        /// <summary>
        /// The item state should show only whether the data has been modified or not.
        /// </summary>
        NoMergeRequests,

        /// <summary>
        /// The item state should take into account whether or not a request is pending.
        /// </summary>
        MergeRequests
    }
}
