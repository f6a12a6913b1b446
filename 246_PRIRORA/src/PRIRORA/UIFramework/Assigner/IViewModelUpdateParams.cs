namespace PRIRORA.UIFramework.Assigner
{
    public interface IViewModelUpdateParams
    {
        /// <summary>
        /// Hint to controls that UI updates can be supplied using the low priority dispatcher
        /// (as opposed to the background priority dispatcher which processes UI updates in
        /// between all UI processing and the receipt of user input). In general, background
        /// priorty UI updates should only be used on updates that require immediacy, such as
        /// buttons where users get physical (mechanical) feedback when they are pressed.
        /// </summary>
        bool UseLowPriorityDispatcherUpdates();
    }
}
