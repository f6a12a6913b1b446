namespace PRIRORA.NetworkTypes.DirectData
{
    /// <summary>
    /// Describes whether or not a project item indexes independently-held data.
    /// </summary>
    public enum ProjectItemType
    {
        /// <summary>
        /// The data associated with this project item is to remain in the current execution environment, and is not associated with a master index item.
        /// </summary>
        PermanentNonIndexing,

        /// <summary>
        /// The data associated with this project item is to remain in the current execution environment, and is the master project item for an index collection.
        /// </summary>
        PermanentIndexing,

        /// <summary>
        /// The data associated with this project item is added to the environment dynamically, and is one of a collection having the same (master) type.
        /// </summary>
        TemporaryIndexed
    }
}
