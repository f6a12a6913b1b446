using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// The full adapter configuration list that its function ("AdaptersList") displays: one
    /// settings item per adapter, whose edits go back through this control.
    /// </summary>
    public class NetworkAdaptersSettingAssignerControlViewModel : AssignerControlViewModel
    {
        private List<IpAddressSettingsListItemViewModel> adapterList = new List<IpAddressSettingsListItemViewModel>();

        /// <summary>Raised with the displayed list once AdapterList holds it.</summary>
        public event EventHandler<ValueEventArgs> AdapterListChanged;

        public IReadOnlyList<IpAddressSettingsListItemViewModel> AdapterList
        {
            get { return adapterList; }
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (!(valueEventArgs is IpSettingsListValueEventArgs listArgs))
                return;
            var items = new List<IpAddressSettingsListItemViewModel>();
            foreach (var adapterSettings in listArgs.AdapterSettingsData)
            {
                var item = new IpAddressSettingsListItemViewModel(EventAssignerControl);
                item.IpAddressSettingsInit(adapterSettings);
                items.Add(item);
            }
            adapterList = items;
            OnPropertyChanged(nameof(AdapterList));
            AdapterListChanged?.Invoke(this, listArgs);
        }
    }
}
