using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel
{
    /// <summary>
    /// The master selected path as its function shows it (the path's regularity and regular, sent as
    /// RegularityRegularValueEventArgs): written from its callers, 027's selected path view model, which builds
    /// it as "MasterSelectedPath", and its channel details, which follow the path it shows.
    /// </summary>
    public class MasterSelectedPathViewModel : AssignerControlViewModel
    {
        private RegularityRegularValueEventArgs selectedPath = RegularityRegularValueEventArgs.NotSet;

        /// <summary>
        /// Raised when the function shows another path.
        /// </summary>
        public event EventHandler SelectedPathChanged;

        public RegularityRegularValueEventArgs SelectedPath
        {
            get { return selectedPath; }
            private set
            {
                if (value.Regularity == selectedPath.Regularity && value.Regular == selectedPath.Regular)
                    return;
                selectedPath = value;
                OnPropertyChanged("SelectedPath");
                SelectedPathChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is RegularityRegularValueEventArgs path)
                SelectedPath = path;
        }
    }
}
