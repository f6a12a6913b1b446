using System.Diagnostics;
using PRIRORA.GUIUtils;
using PRIRORA.Severity;

namespace PRIRORA.UIFramework.FileBrowser
{
    /// <summary>
    /// Base of the browsers that act on their panes: the panes' operation buttons, folder changes
    /// and disk selections come to the derived browser, which sends them on while it is enabled.
    /// </summary>
    public abstract class BrowserOperationsViewModel : ViewModel
    {
        protected static readonly SeverityTraceSource Trace = new GuiSeverityTraceSource("BrowserOperationsViewModel",
            SourceLevels.Warning);

        private bool enabled;

        /// <summary>
        /// Whether the browser takes operations; the derived browser sets it from each update.
        /// </summary>
        public bool Enabled
        {
            get { return enabled; }
            protected set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        /// <summary>
        /// The operation's button then reports its pane and operation to FileOperationHandler.
        /// </summary>
        protected void RegisterFileOperation(FileOperationViewModel operation)
        {
            operation.FileOperationHandler += FileOperationHandler;
        }

        protected abstract void OnFileBrowserSubDirChange(BrowserPaneType browserPane, string newNodePath);

        protected abstract void OnSelectedDiskChange(BrowserPaneType browserPane, SelectableDiskInfoViewModel dvm);

        protected abstract void FileOperationHandler(BrowserPaneType browserPane, FileOperation fileOp);
    }
}
