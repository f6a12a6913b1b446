/*
 * Creates a DualDomainDeviceAutoAssociator that watches the given detection monitor. Its callback
 * sets the LDE device name through the name provider, after converting the port number to a
 * per-network-IO-card regular index.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes;

namespace PRIRORA.LiveDanteExpansion.DualDomain
{
    public class LiveDanteExpansionAutoAssociation
    {
        public LiveDanteExpansionAutoAssociation(LiveDanteExpansionConnectedDeviceDetectionMonitor ldeConnectedDeviceDetectionMonitor)
        {
            new DualDomainDeviceAutoAssociator(
                1,
                ldeConnectedDeviceDetectionMonitor,
                (portNumber, name) => LiveDanteExpansionDeviceNameProvider.SetDeviceName(
                                                                AssignerRegularity.PerNetworkIOCard.ToRegular(
                                                                    portNumber
                                                                    ), name)).SubscribeToEventNotifications();
        }
    }
}
