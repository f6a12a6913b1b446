/*
 * Defines two console sub-modes with explicit values: TimeCode = 0 and ScrollMode = 1.
 */
namespace PRIRORA.NetworkTypes
{
    public enum OracleLargeDisplayConsoleSubMode
    {
        TimeCode = 0,
        ScrollMode = 1
    };
}
