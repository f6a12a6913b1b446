using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.FrontPanel.Data
{
    /// <summary>
    /// The showfile's save status on the status bar: the data root builds its control
    /// ("ShowfileStatus", given the "ShowfileCommandStatus" function while a connection is active),
    /// which shows the save status the project's command feedback sends.
    /// </summary>
    public class ShowfileStatusViewModel : AssignerControlViewModel
    {
        private SaveStatus saveStatus;

        public SaveStatus SaveStatus
        {
            get { return saveStatus; }
            private set
            {
                saveStatus = value;
                OnPropertyChanged(nameof(SaveStatus));
            }
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            var status = valueEventArgs as ProjectSaveStatusEventArgs;
            if (status != null)
                SaveStatus = status.CurrentSaveStatus;
        }
    }
}
