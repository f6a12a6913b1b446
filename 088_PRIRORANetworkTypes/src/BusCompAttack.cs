/*
 * Six attack times, from 0.1 ms at 0 to 30 ms at 5.
 */
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    public enum BusCompAttack
    {
        PointOneMs,
        PointThreeMs,
        OneMs,
        ThreeMs,
        TenMs,
        ThirtyMs
    }
}
