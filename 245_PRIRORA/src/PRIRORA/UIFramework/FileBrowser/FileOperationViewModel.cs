/*
 * Wraps one file operation offered for a browser pane so the UI can bind to it. Its Command runs
 * ExecuteCommand, which calls PerformOperation, and that passes the pane type and the operation to
 * whatever FileOperationHandler delegate the owner has assigned. The call happens only while
 * Enabled is true, and changing Enabled raises a change notification so bound controls can update.
 */
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.FileBrowser
{
    public class FileOperationViewModel : ViewModel
    {
        private bool enabled;
        private readonly FileOperation operation;
        private BrowserPaneType paneType;
        /// <summary>
        /// A public field set by the owner after construction; while it is null, executing the
        /// command does nothing.
        /// </summary>
        public FileOperationDelegate FileOperationHandler;
        private string uiName;
        private ICommand command;
        public FileOperationViewModel(FileOperation fo, BrowserPaneType paneType, string uiName)
        {
            operation = fo;
            PaneType = paneType;
            UIName = uiName;
            // The command parameter is passed along to PerformOperation, which does not use it.
            Command = new SimpleCommand { ExecuteDelegate = ExecuteCommand };
        }

        public BrowserPaneType PaneType
        {
            get { return paneType; }
            private set { paneType = value; }
        }

        public FileOperation Operation
        {
            get { return operation; }
        }

        public string UIName
        {
            get { return uiName; }
            private set { uiName = value; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnPropertyChanged("Enabled");
                }
            }
        }

        public ICommand Command
        {
            get { return command; }
            private set { command = value; }
        }

        private void PerformOperation(object parameter)
        {
            if (enabled)
            {
                // Copying to a local means that clearing the handler between the null check and
                // the call cannot lead to a call through null.
                FileOperationDelegate fod = FileOperationHandler;
                if (fod != null) fod(PaneType, operation);
            }
        }

        private void ExecuteCommand(object parameter)
        {
            PerformOperation(parameter);
        }
    }
}
