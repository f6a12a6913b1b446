using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels {
    /// <summary>
    /// One receiver output, showing only its default and user names.
    /// </summary>
    [ScopeNamePrefix ( "Output." )]
    public class AxientAudioOutputChannelViewModel: ContainerViewModel, IOutputChannelVm
    {
        /// <summary>
        /// Constructor of AxientAudioOutputChannelViewModel
        /// </summary>
        public AxientAudioOutputChannelViewModel () 
        {
            AddChildren ( new ViewModel[] {
                DefaultName = new LabelDisplayViewModel(),
                Name = new ValueDisplayStringViewModel(),
            });
        }

        /// <summary>
        /// Gives this channel's index within its scope; outputs start at 1.
        /// </summary>
        [ScopeIndexSpecifierProperty]
        public int ChannelNumber
        {
            get => channelNumber;
            set => channelNumber = value;
        }

        [AssignableControl("DefaultName", "RenveliaWirelessStagebox.AudioOutput.DefaultName")]
        public LabelDisplayViewModel DefaultName
        {
            get => defaultName;
            private set => defaultName = value;
        }

        [AssignableControl("Name", "RenveliaWirelessStagebox.AudioOutput.Name")]
        public ValueDisplayStringViewModel Name
        {
            get => name;
            private set => name = value;
        }
     
        /// <summary>
        /// Always null, as an output has no name-reset control.
        /// </summary>
        public LedSwitchAssignerControlViewModel ResetName => null;

        private int channelNumber;
        private LabelDisplayViewModel defaultName;
        private ValueDisplayStringViewModel name;
    }
}
