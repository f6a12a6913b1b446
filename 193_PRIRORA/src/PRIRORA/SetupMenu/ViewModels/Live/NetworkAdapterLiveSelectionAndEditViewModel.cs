using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// An adapter selection that also holds the selected adapter's settings and status LED, for the
    /// connectivity page to show and, where editable, edit.
    /// </summary>
    public class NetworkAdapterLiveSelectionAndEditViewModel : NetworkAdapterSelectionViewModel
    {
        private IpAddressSettingsListItemViewModel adapterSettings;
        private ConnectivityLedControlExtendedViewModel adapterStatus;

        public NetworkAdapterLiveSelectionAndEditViewModel(string adapterRole, bool isEditable) : base(adapterRole)
        {
            IsEditable = isEditable;
        }

        /// <summary>Whether the selected adapter's settings may be edited on this page.</summary>
        public bool IsEditable { get; private set; }

        public IpAddressSettingsListItemViewModel AdapterSettings
        {
            get { return adapterSettings; }
        }

        public ConnectivityLedControlExtendedViewModel AdapterStatus
        {
            get { return adapterStatus; }
        }

        /// <summary>Takes the settings and status LED of the adapter now selected.</summary>
        public void InitNetworkAdapterSelection(IpAddressSettingsListItemViewModel settings, ConnectivityLedControlExtendedViewModel status)
        {
            adapterSettings = settings;
            adapterStatus = status;
            OnPropertyChanged(nameof(AdapterSettings));
            OnPropertyChanged(nameof(AdapterStatus));
        }
    }
}
