namespace PRIRORA.AssignerGroups
{
    /// <summary>
    /// Interface for work items queued and processed by the DialogFactory instance
    /// </summary>
    interface PathLayout
    {
        /// <summary>
        /// Called on the DialogFactory worker thread; exceptions are caught and logged there.
        /// </summary>
        void EnableQueue();
    }
}
