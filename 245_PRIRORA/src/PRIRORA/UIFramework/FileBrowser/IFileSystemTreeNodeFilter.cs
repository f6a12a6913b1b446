using System;
using System.Collections.Generic;

namespace PRIRORA.UIFramework.FileBrowser
{
    /// <summary>
    /// Defines operations required of filters over file system nodes.
    /// </summary>
    public interface IFileSystemTreeNodeFilter
    {
        /// <summary>
        /// Apply the filter; return all the nodes in theNodes that pass the filter.
        /// </summary>
        /// <param name="theNodes">Nodes to filter</param>
        /// <returns>Nodes that passed the filter test</returns>
        IEnumerable<FileSystemNodeViewModel> GetFilteredNodes(IEnumerable<FileSystemNodeViewModel> theNodes);

        /// <summary>
        /// Raised when any of the filter parameters change.
        /// </summary>
        event EventHandler FilterParametersChanged;
    }
}
