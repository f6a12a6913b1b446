/*
 * Adds a check state, a flag for whether toggling that state is enabled, and a toggle command to a
 * file-system node view-model. Both flags raise property-change notifications only when their
 * value actually changes.
 */
namespace PRIRORA.UIFramework.FileBrowser
{
    using PRIRORA.NetworkTypes;
    using System.Windows.Input;

    public class CheckableFileSystemNodeViewModel : FileSystemNodeViewModel
    {
        public CheckableFileSystemNodeViewModel(DirItem dirItem) : base(dirItem)
        {
        }

        public CheckableFileSystemNodeViewModel(DirItem dirItem, FsNodeMetadataViewModel mdVm) : base(dirItem, mdVm)
        {
        }

        private bool m_isChecked;
        public bool IsChecked
        {
            get
            {
                return this.m_isChecked;
            }
            set
            {
                // Skipping equal values keeps bound views from receiving redundant IsChecked
                // notifications.
                if (this.m_isChecked != value)
                {
                    this.m_isChecked = value;
                    this.OnPropertyChanged("IsChecked");
                }
            }
        }

        private bool m_toggleCheckEnabled;
        public bool ToggleCheckEnabled
        {
            get
            {
                return this.m_toggleCheckEnabled;
            }
            set
            {
                if (this.m_toggleCheckEnabled != value)
                {
                    this.m_toggleCheckEnabled = value;
                    this.OnPropertyChanged("ToggleCheckEnabled");
                }
            }
        }

        private ICommand m_checkCommand;
        public ICommand ToggleCheckCommand 
        {
            get {
                // If no command was assigned, or null was assigned, the getter returns
                // s_defaultCommand instead.
                return this.m_checkCommand ?? s_defaultCommand;
            }
            set { m_checkCommand = value; }
        }
    }
}
