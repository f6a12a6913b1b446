/*
 * Speed of sound; at 343.21 m/s, one millisecond covers about 0.343 metres.
 */
namespace PRIRORA.NetworkTypes.Constants
{
    public static class EnvironmentalConstants
    {
        public const double SpeedOfSound = 343.21; // [m/s]
    }
}
