/*
 * Defines menu item kinds numbered implicitly from StandardButton = 0 to
 * MainMeterBridgeW140H25PLinkVca = 9.
 */
namespace PRIRORA.NetworkTypes
{
    public enum MenuItemType
    {
        StandardButton,
        ChannelDetailFlyout,
        ChannelDetailProcessingOrderFlyout,
        MainMeterBridge,
        /// <summary>
        /// The MainMeterBridge variants are interleaved with other kinds, sitting at 3, 4, 6, 7 and
        /// 9.
        /// </summary>
        MainMeterBridgeW58H22,
        MasterBusProcessingOrderFlyout,
        MainMeterBridgeW124H22,
        MainMeterBridgePeaksHoldOptionsItem,
        AuxTrackBusLeaderW93Item,
        MainMeterBridgeW140H25PLinkVca,
    }
}
