using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner.Versioning
{
    /// <summary>
    /// The update page: shows the updater's table of component versions, starts the update of the
    /// component in the row the user picks, and shows the progress the update reports.
    /// </summary>
    public class UpdateViewModel : ContainerViewModel, IHandlesProgress
    {
        private readonly Updater updater;

        private bool updateIsInProgress;

        private string message = "";

        private int progressPercent;

        public UpdateViewModel(Updater updater)
        {
            this.updater = updater;
            updater.ProgressHandler = this;
            updater.VersionDataTableChanged += (sender, e) => UpdateUI(() => OnPropertyChanged(nameof(VersionDataTable)));
        }

        /// <summary>
        /// The versions of the components, one row a version.
        /// </summary>
        public VersionDataTable VersionDataTable
        {
            get { return updater.VersionDataTable; }
        }

        public bool UpdateIsInProgress
        {
            get { return updateIsInProgress; }
            private set
            {
                if (updateIsInProgress != value)
                {
                    updateIsInProgress = value;
                    OnPropertyChanged();
                }
            }
        }

        public string Message
        {
            get { return message; }
            private set
            {
                if (message != value)
                {
                    message = value;
                    OnPropertyChanged();
                }
            }
        }

        public int ProgressPercent
        {
            get { return progressPercent; }
            private set
            {
                if (progressPercent != value)
                {
                    progressPercent = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Builds the updater's assigner controls, then loads the children.
        /// </summary>
        public override void Load()
        {
            updater.ConnectToServers();
            base.Load();
        }

        /// <summary>
        /// Starts the update of the component in the row, when the row offers one.
        /// </summary>
        public void DoUpdate(int rowIndex)
        {
            var specifier = new VersionedComponentSpecifier(VersionDataTable.Rows[rowIndex]);
            if (VersionDataTable.IsUpdateAllowed(specifier))
            {
                updater.DoUpdate(specifier);
            }
        }

        public void HandleProgress(ProgressPopupValueEventArgs progressArgs)
        {
            UpdateUI(() =>
            {
                UpdateIsInProgress = progressArgs.UpdateInProgress;
                Message = progressArgs.Message;
                ProgressPercent = progressArgs.PercentageProgress;
            });
        }
    }
}
