using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.IO;
using BrowserPaneType = PRIRORA.UIFramework.FileBrowser.BrowserPaneType;

namespace PRIRORA.UIFramework.Assigner
{
    public abstract class FileBrowserAssignerViewModel : AssignerControlViewModel, PRIRORA.UIFramework.FileBrowser.IFileSystemCommandHandler
    {
        protected FileBrowserAssignerViewModel()
        {
        }

        /// <summary>
        /// Called when the command to descend into a sub-directory is executed.
        /// If <paramref name="newdirPath"/> is blank, then we're to go *UP* a directory.
        /// </summary>
        public void DescendDirectory(BrowserPaneType browserPane, String newdirPath)
        {
            SendAssignerCommand(new FileCmdAssignerArgs(FileCommand.ChangeDir, newdirPath) { PaneType = (NetworkTypes.BrowserPaneType)browserPane});
        }

        /// <summary>
        /// Called when the command to go up a directory is executed.
        /// </summary>
        public void AscendDirectory(BrowserPaneType browserPane)
        {
            // Going up reuses the descend command with an empty path, which the device treats as
            // moving to the parent directory.
            SendAssignerCommand(new FileCmdAssignerArgs(FileCommand.ChangeDir, string.Empty) { PaneType = (NetworkTypes.BrowserPaneType)browserPane}); 
        }

        /// <summary>
        /// Called when the command to make a new directory gets executed.
        /// </summary>
        public void MakeDirectory(BrowserPaneType browserPane, String parentDir, String newDir)
        {
            // Only the combined path is sent and the pane is not set, so the device works out the
            // location from the path alone.
            string newDirPath = Path.Combine(parentDir, newDir);
            SendAssignerCommand(new FileCmdAssignerArgs(FileCommand.NewDir, new List<string>() { newDirPath }));
        }

        /// <summary>
        /// Called when the command to copy or move paths 
        /// is executed.
        /// </summary>
        public void CopyOrMove(BrowserPaneType source, BrowserPaneType dest, List<String> sourcePaths, string destPath, bool isMove)
        {
            // Neither pane is sent, only the source paths and the destination path, so both must
            // already be full paths.
            SendAssignerCommand(new FileCmdAssignerArgs((isMove ? FileCommand.Move : FileCommand.Copy), sourcePaths, destPath));
        }

        /// <summary>
        /// Called when the command to delete a path value gets executed.
        /// </summary>
        public void Delete(BrowserPaneType browserPane, List<String> paths)
        {
            SendAssignerCommand(new FileCmdAssignerArgs(FileCommand.Delete, paths));
        }
        
        /// <summary>
        /// Called when the command to rename a source path value gets executed.
        /// Renaming happens in place, so we need the old name to formulate the path to it.
        /// </summary>
        public void Rename(BrowserPaneType browserPane, string parentDirPath, string oldName, string newName)
        {
            // The device needs the full path of the existing item, but the new name goes as a bare
            // name because the item is renamed inside the same directory.
            string oldPath = Path.Combine(parentDirPath, oldName);
            SendAssignerCommand(new FileCmdAssignerArgs(FileCommand.Rename, new List<string>() { oldPath }, newName));
        }

        public void SetAttributes(BrowserPaneType browserPane, List<string> sourcePaths, FileAttributes attrs)
        {
            SendAssignerCommand(new FileCmdAssignerArgs(FileCommand.SetAttributes, sourcePaths, attrs)); 
        }

        public void SelectDisk(BrowserPaneType browserPane, string diskRoot)
        {
            SendAssignerCommand(new FileCmdAssignerArgs(FileCommand.ChangeDisk, diskRoot) { PaneType = (NetworkTypes.BrowserPaneType)browserPane }); 
        }

        public void SetSystemTemplatesMode(BrowserPaneType browserPane, bool isTemplatesMode)
        {
            // Leaving templates mode has no command of its own; the user files mode is sent
            // instead to show the normal listing again.
            var assignerArgs = (isTemplatesMode ? new FileCmdAssignerArgs(FileCommand.SetSystemTemplateFilesMode) : new FileCmdAssignerArgs(FileCommand.SetUserFilesMode));
            assignerArgs.PaneType = (NetworkTypes.BrowserPaneType)browserPane;
            SendAssignerCommand(assignerArgs); 
        }

        public void SetUserTemplatesMode(BrowserPaneType browserPane, bool isTemplatesMode)
        {
            var assignerArgs = (isTemplatesMode ? new FileCmdAssignerArgs(FileCommand.SetUserTemplateFilesMode) : new FileCmdAssignerArgs(FileCommand.SetUserFilesMode));
            assignerArgs.PaneType = (NetworkTypes.BrowserPaneType)browserPane;
            SendAssignerCommand(assignerArgs);
        }

        /// <summary>
        /// Derived classes decide how the built arguments reach the device.
        /// </summary>
        protected abstract void SendAssignerCommand(ValueEventArgs arg);
    }
}
