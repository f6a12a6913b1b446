/*
 * Main is 0, so it is the default, and Fallback is 1.
 */
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum ClockLevel
    {
        Main,
        Fallback
    }
}
