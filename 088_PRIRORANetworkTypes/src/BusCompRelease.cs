using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Four fixed release times at values 0 to 3, then Auto at 4.
    /// </summary>
    public enum BusCompRelease
    {
        PointOneSec,
        PointThreeSec,
        PointSixSec,
        OnePointTwoSec,
        Auto
    }
}
