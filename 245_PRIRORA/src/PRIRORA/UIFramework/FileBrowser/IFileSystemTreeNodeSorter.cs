namespace PRIRORA.UIFramework.FileBrowser
{
    using System.Collections.Generic;

    /// <summary>
    /// Interface definition for sorter classes
    /// 
    /// All sorters are required to return a new list any time GetSortedNodes
    /// is passed a sequence of FileSystemNodeViewModel.
    /// </summary>
    public interface IFileSystemTreeNodeSorter
    {
        /// <summary>Presentation name for the sort method</summary>
        string Description { get; }

        /// <summary>Method to sort the supplied sequence of FileSystemNodeViewModels</summary>
        /// <param name="nodes">Collection of nodes to be sorted</param>
        IEnumerable<FileSystemNodeViewModel> GetSortedNodes(IEnumerable<FileSystemNodeViewModel> nodes);

        /// <summary>Property indicating if reverse sort is currently selected</summary>
        bool ReverseSort { get; }

        /// <summary>Method to set reverse-sort selection flag</summary>
        /// <param name="reverse">The new value of the reverse-sort flag</param>
        /// <returns>True if the call changed the flag</returns>
        bool SetReverseSort(bool reverse);
    }
}
