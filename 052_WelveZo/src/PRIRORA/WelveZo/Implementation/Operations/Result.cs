/*
 * Numbered result kinds: Get, Set and Update alongside failure kinds such as BadChecksum and
 * UndefinedParameter.
 */
namespace PRIRORA.WelveZo.Implementation.Operations
{
    public enum Result
    {
        None = 0,
        Get = 1,
        Set = 2,
        Update = 3,
        BadChecksum = 4,
        DataAssumedCorrupt = 5,
        UnhandledResultCode = 6,
        UndefinedParameter = 7,
        UnsupportedProtocolVersion = 8,
    }
}
