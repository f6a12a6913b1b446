/*
 * View model for the ULXD4Q classification. It adds to the shared base a
 * ULXD4_AudioChannelsViewModel built with the arguments 4 and 0 and registered as a child.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.RenveliaWirelessStagebox.ViewModels
{
    [DeviceClassification ( "ULXD4Q", false )]
    [ScopeNamePrefix ( "NetIoULXD4Q." )]
    [ScopeRegularity ( AssignerRegularity.PerRemoteIODevice )]
    public class ULXD4Q_ViewModel : RenveliaWirelessStagebox_ViewModel, IHasChannels
    {
        public ULXD4Q_ViewModel() {
            channelsVm = new ULXD4_AudioChannelsViewModel ( 4, 0 );
            // The cast back to the concrete container type cannot fail, because the field was
            // assigned just above.
            AddChildren ( new[] { (ULXD4_AudioChannelsViewModel) Channels } );
        }

        private readonly IChannelsVm channelsVm;

        [AssignableComponent ( "Channels" )]
        public IChannelsVm Channels => channelsVm;
    }
}
