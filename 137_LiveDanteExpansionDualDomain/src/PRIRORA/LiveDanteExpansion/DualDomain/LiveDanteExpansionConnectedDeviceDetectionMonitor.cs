/*
 * Forwards every ConnectedDeviceChanged event from the given announcer to the base
 * OnConnectedDeviceChanged and drops the sender.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.LiveDanteExpansion.DualDomain
{
    public class LiveDanteExpansionConnectedDeviceDetectionMonitor : ConnectedDeviceDetectionMonitor
    {
        public LiveDanteExpansionConnectedDeviceDetectionMonitor(IAnnouncesConnectedDeviceChanged connectedDeviceChangedAnnouncer)
        {
            connectedDeviceChangedAnnouncer.ConnectedDeviceChanged += (sender, e) => OnConnectedDeviceChanged(e);
        }
    }
}
