/*
 * Holds three ownership controls for one channel. Each control is created once in the constructor
 * and registered as a child of the container, so the property and the child list refer to the same
 * instance.
 */
using JetBrains.Annotations;
using MixedFormatStageBox.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using System.Windows;

namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    /// <summary>
    /// Ownership screen model for a single digital input channel. Unlike the device models, it
    /// binds through AssignableDigitalInputControl and has no bulk switches.
    /// </summary>
    public sealed class DigitalInputChannelOwnershipViewModel : ContainerViewModel, IOwnership
    {
        [UsedImplicitly, AssignableDigitalInputControl("OwnerName")]
        public LabelDisplayViewModel OwnerName { get; private set; }

        [UsedImplicitly, AssignableDigitalInputControl("LocalOwnership")]
        public EnumAssignerControlViewModel<OwnershipState> LocalOwnership { get; private set; }

        /// <summary>
        /// Unlike the other two, this attribute takes a second string, LocalOwnership.Switch, after
        /// its key.
        /// </summary>
        [UsedImplicitly, AssignableDigitalInputControl("LocalOwnershipSwitch", "LocalOwnership.Switch")]
        public LedSwitchAssignerControlViewModel LocalOwnershipSwitch { get; private set; }

        public DigitalInputChannelOwnershipViewModel()
        {
            // The array order sets the child order. A control left out of this array would leave
            // its property null, since nothing else assigns it.
            AddChildren(new ViewModel[]
                {
                    (OwnerName = new LabelDisplayViewModel()),
                    (LocalOwnership = new EnumAssignerControlViewModel<OwnershipState>()),
                    (LocalOwnershipSwitch = new LedSwitchAssignerControlViewModel())
                });
        }
    }
}
