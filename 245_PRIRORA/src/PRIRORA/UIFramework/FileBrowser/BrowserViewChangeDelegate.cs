using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.FileBrowser
{
    /// <summary>
    /// Delegate signature for a callback that a FileBrowserViewModel can call when its view is changed;
    /// this should parameterise the new root path (expected to be the full path to the new folder).
    /// </summary>
    public delegate void BrowserViewChangeDelegate(BrowserPaneType browserPane, String newNodePath);
}
