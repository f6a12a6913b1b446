using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;
// ReSharper disable InconsistentNaming

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels {
    /// <summary>
    /// AD4Q shares the PerRemoteIODevice regularity with the other three receiver types, so they are
    /// numbered in one shared range.
    /// </summary>
    [DeviceClassification("AD4Q", false)]
    [ScopeNamePrefix("NetIoAD4Q.")]
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    public class AD4Q_ViewModel : RenveliaWirelessStagebox_ViewModel, IHasChannels
    {
        public AD4Q_ViewModel() {
            // Four inputs and one output, giving inputs 1 to 4 and output 1.
            channelsVm = new AxientAudioChannelsViewModel ( 4, 1 );
            // The cast must match the type built on the line above, or it throws when the object
            // is built.
            AddChildren ( new[] { (AxientAudioChannelsViewModel) Channels } );
        }

        private readonly IChannelsVm channelsVm;

        [AssignableComponent("Channels")]
        public IChannelsVm Channels => channelsVm;
    }
}
