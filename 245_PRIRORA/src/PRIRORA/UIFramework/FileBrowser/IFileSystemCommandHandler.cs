using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.FileBrowser
{
    /// <summary>
    /// This interface is implemented to provide support facilities (select disk, move files,
    /// and so on) for a given FileBrowser pane.
    /// </summary>
    public interface IFileSystemCommandHandler
    {
        /// <summary>
        /// Descend into a subdirectory in the Browser.
        /// </summary>
        /// <param name="browserPane">Which FileBrowser are we changing?</param>
        /// <param name="newdirPath">Subdirectory to descend into</param>
        void DescendDirectory(BrowserPaneType browserPane, String newdirPath);

        /// <summary>
        /// Ascend the hierarchy one level.
        /// </summary>
        /// <param name="browserPane">Which FileBrowser are we acting on?</param>
        void AscendDirectory(BrowserPaneType browserPane);

        /// <summary>
        /// Create a new directory at the current level in the Browser
        /// </summary>
        /// <param name="browserPane">Which FileBrowser are we acting on?</param>
        /// <param name="parentDir">Full path of directory to create new directory in</param>
        /// <param name="newDir">Name of new directory to be created</param>
        void MakeDirectory(BrowserPaneType browserPane, String parentDir, String newDir);

        /// <summary>
        /// Perform a Copy or Move of one or more source paths to a destination path,
        /// but allow the source and destination paths to be in different panes
        /// </summary>
        /// <param name="source">The pane from which the files to be copied or moved came</param>
        /// <param name="dest">The pane to which the items are going to be copied or moved</param>
        /// <param name="sourcePaths">The source paths</param>
        /// <param name="destPath">The destination path</param>
        /// <param name="isMove"><c>true</c> for a Move operation, <c>false</c> for a Copy</param>
        void CopyOrMove(BrowserPaneType source, BrowserPaneType dest, List<string> sourcePaths, string destPath, bool isMove);

        /// <summary>
        /// Delete the specified Paths
        /// </summary>
        /// <param name="browserPane">Which FileBrowser are we acting on?</param>
        /// <param name="paths">Paths of the items to be deleted</param>
        void Delete(BrowserPaneType browserPane, List<String> paths);

        /// <summary>
        /// Rename the item indicated by the path parent dir + old name to be parent dir + new name
        /// </summary>
        /// <param name="browserPane">Which FileBrowser are we acting on?</param>
        /// <param name="parentDirPath">Which directory is the source of the rename item in?</param>
        /// <param name="oldName">Existing name of the item to be renamed</param>
        /// <param name="newName">New name of the item</param>
        void Rename(BrowserPaneType browserPane, String parentDirPath, String oldName, String newName);

        /// <summary>
        /// Set attributes of file(s). Applies the given <paramref name="attrs"/> to each path.
        /// </summary>
        /// <param name="browserPane">Pane that the operation is called from</param>
        /// <param name="sourcePaths">Paths of source files (or a single item) to have their attributes set to the given <paramref name="attrs"/> value</param>
        /// <param name="attrs">File attributes to be applied to all files</param>
        void SetAttributes(BrowserPaneType browserPane, List<String> sourcePaths, System.IO.FileAttributes attrs);

        /// <summary>
        /// Select a different disk for the pane
        /// </summary>
        /// <param name="browserPane">Which FileBrowser are we acting on?</param>
        /// <param name="diskRoot">Root path of the selected disk</param>
        void SelectDisk(BrowserPaneType browserPane, String diskRoot);

        /// <summary>
        /// Select or deselect system templates mode for the pane
        /// </summary>
        /// <param name="browserPane">Which FileBrowser are we acting on?</param>
        /// <param name="isTemplatesMode">True to set system templates mode on, false to turn templates mode off</param>
        void SetSystemTemplatesMode(BrowserPaneType browserPane, bool isTemplatesMode);

        /// <summary>
        /// Select or deselect user templates mode for the pane
        /// </summary>
        /// <param name="browserPane">Which FileBrowser are we acting on?</param>
        /// <param name="isTemplatesMode">True to set user templates mode on, false to turn templates mode off</param>
        void SetUserTemplatesMode(BrowserPaneType browserPane, bool isTemplatesMode);
    }
}
