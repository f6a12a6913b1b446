/*
 * Eight handler states numbered 0 to 7 in order; Disabled is the default zero.
 */
namespace SolteRen.Domains
{
    public enum DomainHandlerState
    {
        Disabled,
        Discovering,
        Disconnected,
        Identifying,
        Identified,
        Connecting,
        Connected,
        Error
    }
}
