/*
 * Lists stream directions as uint values 0 to 3, with Undefined at zero.
 */
namespace SolteRen.Browsing
{
    public enum SdpStreamDirection : uint
    {
        Undefined       = 0,
        ReceiveOnly     = 1,
        SendAndReceive  = 2,
        SendOnly        = 3
    }
}
