/*
 * Defines message sub-modes with explicit, non-contiguous values 0, 1, 5 and 255.
 */
namespace PRIRORA.NetworkTypes
{
    public enum OracleLargeDisplayMessageSubMode
    {
        Blank = 0,
        WaitingForConfig = 1,
        Configuration = 5,
        AllBlank = 255
    };
}
