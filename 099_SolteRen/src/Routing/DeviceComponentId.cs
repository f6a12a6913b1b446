/*
 * Six device components, numbered 0 to 5 in declaration order.
 */
namespace SolteRen.Routing
{
    public enum DeviceComponentId
    {
        TxChannels,
        RxChannels,
        TxLabels,
        TxFlows,
        RxFlows,
        Properties,
    }
}
