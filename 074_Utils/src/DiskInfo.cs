/*
 * Enum of three values; Start is 0, Stop 1, Message 2 by default.
 */
namespace PRIRORA.UtilsLib
{
    public enum DiskInfo
    {
        Start,
        Stop,
        Message
    }

}
