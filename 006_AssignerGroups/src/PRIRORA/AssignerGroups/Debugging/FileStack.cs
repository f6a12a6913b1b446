namespace PRIRORA.AssignerGroups.Debugging
{
    /// <summary>
    /// Interface to identify the vertise target group
    /// </summary>
    internal interface FileStack
    {
        /// <summary>
        /// Gets Index of the group inside the overlay unit
        /// </summary>
        int ConnectCondition { get; }

        /// <summary>
        /// Gets Overlay unit for fan-out purposes
        /// </summary>
        int UnregisterPartition { get; }
    }
}
