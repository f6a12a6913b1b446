/*
 * Extends the dual network adapter view model with a bindable DanteControlIdName that mirrors the
 * current Dante ownership name setting. The name is read once in the constructor and read again on
 * each CurrentNameChanged event.
 */
using PRIRORA.ModalDialog;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.ViewModel
{
    public class DanteNetworkSetupViewModel : DualNetworkAdaptersViewModel
    {
        public DanteNetworkSetupViewModel(string rootName) : base(rootName)
        {
            DanteOwnershipNameSettingViewer.TheSettingsViewer.CurrentNameChanged += Viewer_OnCurrentNameChanged;
            UpdateDanteControlIdName();
        }

        private string _danteControlIdName;
        public string DanteControlIdName
        {
            get => _danteControlIdName;
            private set
            {
                // PropertyChanged is raised only when the name actually differs, so repeated
                // identical names cause no UI update.
                if (_danteControlIdName != value)
                {
                    _danteControlIdName = value;
                    OnPropertyChanged(nameof(DanteControlIdName));
                }
            }
        }

        private void UpdateDanteControlIdName()
        {
            DanteControlIdName = DanteOwnershipNameSettingViewer.TheSettingsViewer.CurrentName;
        }

        private void Viewer_OnCurrentNameChanged(object sender, TextValueEventArgs e)
        {
            // The event arguments are ignored, and the name is read again from the setting viewer.
            UpdateDanteControlIdName();
        }
    }
}
