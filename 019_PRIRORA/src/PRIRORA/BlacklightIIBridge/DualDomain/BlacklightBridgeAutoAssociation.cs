/*
 * On construction, wires automatic naming of bridge devices. It creates an associator sized to the
 * number of per-card regulars, attaches it to the given detection monitor and subscribes it to
 * notifications.
 */
using PRIRORA.DualDomainRouting;
using PRIRORA.NetworkTypes;

namespace PRIRORA.BlacklightIIBridge.DualDomain
{
    public class BlacklightBridgeAutoAssociation
    {
        public BlacklightBridgeAutoAssociation(ConnectedDeviceDetectionMonitor connectedDeviceDetectionMonitor)
        {
            int blacklightRibbonPanelStandardDatabaseRowType = AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerBlacklightCard);
            // The callback converts the reported port index to a regular before calling
            // SetDeviceName, because the name provider keys its map by regular; the detected MAC
            // address becomes the device name.
            new DualDomainDeviceAutoAssociator(blacklightRibbonPanelStandardDatabaseRowType, connectedDeviceDetectionMonitor,
                (m_blacklightPortIndex, macAddress) => BlacklightBridgeDeviceNameProvider.SetDeviceName(AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBlacklightCard, m_blacklightPortIndex), macAddress)).SubscribeToEventNotifications();
        }
    }
}
