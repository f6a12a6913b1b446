namespace PRIRORA.DisplayUtils.ConsoleConfig
{
    /// <summary>
    /// Implemented in ALL our partial manager implementations
    /// </summary>
    public interface IInterCancellingSelectedPathCollection
    {
        /// <summary>
        /// A member of this contract cannot be added or changed without updating every implementing
        /// manager.
        /// </summary>
        bool IsCollectionSelected { get; set; }

        bool HasPathsToEdit { get; set; }

        bool MovingInProgress { get; set; }

        bool CopyingInProgress { get; set; }

        bool CanCopy { get; set; }

        void SetAsCurrentSelectedPathCollection();
    }
}
