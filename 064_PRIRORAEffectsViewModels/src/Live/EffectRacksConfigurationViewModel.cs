using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Effects;

namespace PRIRORA.Effects.ViewModels.Live
{
    /// <summary>
    /// The effects racks' headers (one per rack, PerRack's regulars) and the header of the rack that
    /// hosts the selected effects slot, which follows the slot's number as its function shows it.
    /// Written from its caller, 109's effects view (the selected rack's header and its change event).
    /// </summary>
    public class EffectRacksConfigurationViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly FxSlotViewModel selectedFxSlot;
        private readonly ReadOnlyCollection<EffectRackHeaderViewModel> rackHeaders;
        private EffectRackHeaderViewModel selectedFxSlotHostRackHeader;

        public EffectRacksConfigurationViewModel(FxSlotViewModel selectedFxSlot)
        {
            this.selectedFxSlot = selectedFxSlot;
            rackHeaders = new ReadOnlyCollection<EffectRackHeaderViewModel>(
                AssignerRegularity.PerRack.AllRegulars().Select(rack => new EffectRackHeaderViewModel(rack)).ToList());
            AddChildren(rackHeaders);
            selectedFxSlot.FxSlotNumber.ValueChanged += OnSelectedFxSlotNumberChanged;
        }

        /// <summary>Raised when the selected slot moves to another rack.</summary>
        public event EventHandler SelectedRackChanged;

        public ReadOnlyCollection<EffectRackHeaderViewModel> RackHeaders { get { return rackHeaders; } }

        /// <summary>The header of the rack hosting the selected slot; null until the slot shows a number in a rack.</summary>
        public EffectRackHeaderViewModel SelectedFxSlotHostRackHeader
        {
            get { return selectedFxSlotHostRackHeader; }
            private set
            {
                if (value == selectedFxSlotHostRackHeader)
                    return;
                selectedFxSlotHostRackHeader = value;
                OnPropertyChanged("SelectedFxSlotHostRackHeader");
                SelectedRackChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.Load((IEnumerable<ILoadsInAssignerScope>)rackHeaders);
        }

        private void OnSelectedFxSlotNumberChanged(object sender, EventArgs e)
        {
            var hostRack = selectedFxSlot.HostRackNumber;
            SelectedFxSlotHostRackHeader = rackHeaders.FirstOrDefault(header => header.Rack == hostRack);
        }
    }
}
