/*
 * Extends a disk info view-model with a selection flag and a drive-selection command that views
 * can bind to.
 */
namespace PRIRORA.UIFramework.FileBrowser
{
    using System.Windows.Input;

    /// <summary>
    /// A disk info/usage view-model for disk info that can be selected.
    /// </summary>
    public class SelectableDiskInfoViewModel : DiskInfoViewModel
    {
        public ICommand SelectDriveCommand { get; set; }

        private bool m_selected;
        public bool Selected
        {
            get
            {
                return this.m_selected;
            }
            set
            {
                // Notifies only on a real change in selection.
                if (this.m_selected != value)
                {
                    this.m_selected = value;
                    this.OnPropertyChanged("Selected");
                }
            }
        }

        public SelectableDiskInfoViewModel(ICommand selectCommand, string diskPath) : base(diskPath)
        {
            this.SelectDriveCommand = selectCommand;
        }

        /// <summary>
        /// With this constructor, SelectDriveCommand stays null until it is assigned through its
        /// public setter.
        /// </summary>
        public SelectableDiskInfoViewModel(string diskPath) : base(diskPath)
        { 
        }
    }
}
