/*
 * Represents a pair of input channels as one assignable unit. It keeps the two channel view models
 * handed to the constructor, creates and registers only the SrcInput switch as a child, and
 * exposes an index and an enabled flag. The two channels are stored for reading but are not added
 * as children of this container.
 */
namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    using global::MixedFormatStageBox.ViewModels;
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;

    [ScopeNamePrefix("DigitalInputPair.")]
    public class DigitalInputChannelPairViewModel : ContainerViewModel, IInputChannelPairVm
    {
        private int index;
        private LedSwitchAssignerControlViewModel srcInput;
        private IChannelVm first;
        private IChannelVm second;
        private bool enabled = true;
        public DigitalInputChannelPairViewModel(IChannelVm first, IChannelVm second)
        {
            // SrcInput is assigned inside the AddChildren argument, so the property holds the same
            // instance that is registered as a child.
            AddChildren(
                SrcInput = new LedSwitchAssignerControlViewModel());
            // The channels are stored as given, with no null check, and cannot be replaced
            // afterwards because their setters are private.
            this.First = first;
            this.Second = second;
        }

        [ScopeIndexSpecifierProperty]
        public int Index
        {
            get => index;
            set => index = value;
        }

        [AssignableDigitalInputPairControl("SrcInput")]
        public LedSwitchAssignerControlViewModel SrcInput
        {
            get => srcInput;
            private set => srcInput = value;
        }

        public IChannelVm First
        {
            get => first;
            private set => first = value;
        }

        public IChannelVm Second
        {
            get => second;
            private set => second = value;
        }


        public bool Enabled
        {
            get => enabled;
            set
            {
                // Returning early on an unchanged value means OnPropertyChanged is raised only
                // when Enabled actually flips, not on every assignment.
                if (enabled == value)
                {
                    return;
                }

                enabled = value;
                OnPropertyChanged(nameof(Enabled));
            }
        }
    }
}
