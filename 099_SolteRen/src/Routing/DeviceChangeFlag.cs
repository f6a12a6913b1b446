/*
 * Eighteen change kinds numbered 0 to 17 by order, not as bit values; the first six match
 * DeviceComponentId in name and number.
 */
namespace SolteRen.Routing
{
    public enum DeviceChangeFlag
    {
        TxChannels,
        RxChannels,
        TxLabels,
        TxFlows,
        RxFlows,
        Properties,
        DisplayGroups,
        Name,
        State,
        Stale,
        Status,
        Addresses,
        RxFlowErrorFlags,
        RxFlowEarlyPackets,
        RxFlowLatePackets,
        RxFlowDroppedPackets,
        RxFlowOutOfOrderPackets,
        RxFlowMaxLatency
    }
}
