namespace PRIRORA.AssignerGroups.Debugging
{
    /// <summary>
    /// Class to handle AssignerGroups.Debugging.GroupTreeNodeRequest
    /// </summary>
    internal interface BookmarkHelper
    {
        /// <summary>
        /// Handles AssignerGroups.Debugging.GroupTreeNodeRequest
        /// </summary>
        void LoadActivity();
    }
}
