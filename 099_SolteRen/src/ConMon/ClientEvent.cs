/*
 * Client event kinds with implicit values from 0, so reordering them changes each number.
 */
namespace SolteRen.ConMon
{
    public enum ClientEvent
    {
        DomainChanging,
        DomainChanged,
        DdmConnectionChanged,
        LocalConnectionChanged,
        LocalReadyChanged,
        RemoteReadyChanged,
        MaxBodySizeChanged
    }
}
