namespace PRIRORA.AssignerGroups.Debugging
{
    using System;

    /// <summary>
    /// Interface to handle message selector groups.
    /// </summary>
    internal interface SelectionStack
    {
        /// <summary>
        /// Event to notify when the group is changed.
        /// </summary>
        event EventHandler childFilter;

        /// <summary>
        /// Detaches from the group.
        /// </summary>
        /// <returns>Returns whether the object is detached.</returns>
        bool DetachGroup();

        /// <summary>
        /// Process the new message.
        /// </summary>
        void NavigatePane();
    }
}
