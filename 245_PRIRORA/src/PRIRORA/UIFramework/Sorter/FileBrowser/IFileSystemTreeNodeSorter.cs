using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PRIRORA.UIFramework.FileBrowser;


namespace PRIRORA.UIFramework.Sorter.FileBrowser
{
    /// <summary>
    /// Defines operations required of FileBrowser Sorter UI elements that work with FileSystemNodeViewModels
    /// </summary>
    public interface IFileSystemTreeNodeSorter : IGenericSorter<FileBrowserSortParameters>
    {
        /// <summary>
        /// Notify when the sorter parameters are changed
        /// </summary>
        event EventHandler SorterParametersChanged;

        /// <summary>
        /// A human-readable description telling the user what it does, in one short paragraph
        /// </summary>
        String Description { get; }

        /// <summary>
        /// Apply sort criteria to the given nodes
        /// </summary>
        /// <param name="nodes">Nodes to sort</param>
        /// <returns>The sorted nodes</returns>
        IEnumerable<FileSystemNodeViewModel> GetSortedNodes(IEnumerable<FileSystemNodeViewModel> nodes);
    }
}
