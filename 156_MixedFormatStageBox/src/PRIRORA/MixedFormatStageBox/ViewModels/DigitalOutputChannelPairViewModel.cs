/*
 * Holds two output channel view models and an enabled flag as one pair. Unlike the input pair, it
 * creates no child controls and carries no scope attributes, so Index is plain state set by the
 * caller.
 */
namespace PRIRORA.MixedFormatStageBox.ViewModels
{
    using PRIRORA.TempestDante.IODevice.ViewModels;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework.Assigner.Annotations;

    public class DigitalOutputChannelPairViewModel : ContainerViewModel, IOutputChannelPairVm
    {
        private int index;
        private IChannelVm first;
        private IChannelVm second;
        private bool enabled = true;
        /// <summary>
        /// The channels are stored as given, with no null check, and AddChildren is never called,
        /// so this container has no children of its own here.
        /// </summary>
        public DigitalOutputChannelPairViewModel(IChannelVm first, IChannelVm second)
        {
            this.First = first;
            this.Second = second;
        }

        public int Index
        {
            get => index;
            set => index = value;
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
                // The early return means the change notification is raised only when the value
                // really changes.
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
