using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.FileBrowser
{
    /// <summary>
    /// Delegate signature for a callback that a FileBrowserViewModel can call to report
    /// that it has updated its file list e.g. as a result of applying a filter.
    /// </summary>
    public delegate void BrowserNodeListChangeDelegate(BrowserPaneType browserPane, IEnumerable<FileSystemNodeViewModel> nodes);
}
