/*
 * Holds the ownership controls for an input channel: a label for the owner's name, an
 * OwnershipState enum control and an LED switch for local ownership. All three are built in the
 * constructor, registered as children and exposed through IOwnership, with no further logic in
 * this class.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DanteStageBoxGUI.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    public sealed class InputChannelOwnershipViewModel : ContainerViewModel, IOwnership, INotifyPropertyChanged
    {
        public InputChannelOwnershipViewModel()
        {
            // The children are created only here, and private setters keep them fixed outside this
            // class.
            AddChildren(
                OwnerName = new LabelDisplayViewModel(), 
                LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>(), 
                LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel());
        }

        [AssignableAnalogueInputControl("OwnerName")]
        public LabelDisplayViewModel OwnerName { get; private set; }

        [AssignableAnalogueInputControl("LocalOwnership")]
        public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }

        [AssignableAnalogueInputControl("LocalOwnershipSwitch", "LocalOwnership.Switch")]
        public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }
    }
}
