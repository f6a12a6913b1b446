/*
 * View model for the AD4D classification. It inherits the connection controls of the shared
 * stagebox base and adds one channel container with two inputs and one output, which it registers
 * as a child.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;
// ReSharper disable InconsistentNaming

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels {
    [DeviceClassification("AD4D", false)]
    [ScopeNamePrefix("NetIoAD4D.")]
    [ScopeRegularity(AssignerRegularity.PerRemoteIODevice)]
    public class AD4D_ViewModel: RenveliaWirelessStagebox_ViewModel, IHasChannels
    { 
        public AD4D_ViewModel() {
            channelsVm = new AxientAudioChannelsViewModel ( 2, 1 );
            // The cast to the concrete container type cannot fail, because the field was assigned
            // just above.
            AddChildren ( new[] { (AxientAudioChannelsViewModel) Channels } );
        }

        private readonly IChannelsVm channelsVm;

        [AssignableComponent("Channels")]
        public IChannelsVm Channels => channelsVm;
    }
}
