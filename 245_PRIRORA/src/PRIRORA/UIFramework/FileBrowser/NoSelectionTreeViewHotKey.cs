/*
 * Declares callback signatures reporting, per browser pane, either a single highlighted node or a
 * collection of selected nodes.
 */
namespace PRIRORA.UIFramework.FileBrowser
{
  using System.Collections.Generic;
  using NetworkTypes;

  public delegate void BrowserHighlightChangeDelegate(BrowserPaneType browserPane, FileSystemNodeViewModel node);
  public delegate void BrowserSelectionChangeDelegate(BrowserPaneType browserPane, IEnumerable<FileSystemNodeViewModel> nodes);
} // End of UIFramework namespace
