/*
 * Three connection stages, numbered implicitly 0 to 2 in declaration order.
 */
namespace SolteRen.ConMon
{
    public enum ConMonManagerClientConnectionState
    {
        Initialised,
        Connecting,
        Connected
    }
}
