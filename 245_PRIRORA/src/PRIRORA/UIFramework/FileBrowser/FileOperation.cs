/*
 * Names file actions a browser pane can request, and a callback reporting one with its pane.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.FileBrowser
{
    public enum FileOperation
    {
        Rename,
        Copy,
        Move,
        Delete,
        ToggleReadOnly,
        MakeNewDir,
        GoToParentDir
    }

    public delegate void FileOperationDelegate(BrowserPaneType paneType, FileOperation fo);
}
