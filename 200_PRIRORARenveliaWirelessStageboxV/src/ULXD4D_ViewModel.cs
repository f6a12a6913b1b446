/*
 * View model for the ULXD4D classification. It adds to the shared base a
 * ULXD4_AudioChannelsViewModel built with the arguments 2 and 0 and registered as a child. Unlike
 * the AD4D model, it uses that container type rather than AxientAudioChannelsViewModel.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels
{
    [DeviceClassification ( "ULXD4D", false )]
    [ScopeNamePrefix ( "NetIoULXD4D." )]
    [ScopeRegularity ( AssignerRegularity.PerRemoteIODevice )]
    public class ULXD4D_ViewModel : RenveliaWirelessStagebox_ViewModel, IHasChannels
    {
        public ULXD4D_ViewModel()
        {
            channelsVm = new ULXD4_AudioChannelsViewModel ( 2, 0 );
            // The cast back to the concrete container type cannot fail, because the field was
            // assigned just above.
            AddChildren ( new[] { (ULXD4_AudioChannelsViewModel) Channels } );
        }

        private readonly IChannelsVm channelsVm;

        [AssignableComponent ( "Channels" )]
        public IChannelsVm Channels => channelsVm;
    }
}
