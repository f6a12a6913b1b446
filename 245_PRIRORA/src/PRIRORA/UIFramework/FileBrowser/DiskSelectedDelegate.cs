using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.FileBrowser
{
    /// <summary>
    /// Delegate signature for a callback that a FileBrowserViewModel can call when a disk is selected.
    /// </summary>
    public delegate void DiskSelectedDelegate(BrowserPaneType browserPane, SelectableDiskInfoViewModel dvm);
}
