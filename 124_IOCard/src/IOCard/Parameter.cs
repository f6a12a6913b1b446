/*
 * Fixes a numeric id from 0 to 9 for each card parameter, from gain and achieved gain through
 * their offsets.
 */
namespace PRIRORA.IOCard
{
// ReSharper disable InconsistentNaming
    internal enum Parameter
        // ReSharper restore InconsistentNaming
    {
        Gain = 0,
        AchievedGain = 1,
        HighSensitivity = 2,
        PhantomPower = 3,
        Attention = 4,
        Pad = 5,
        HpfIn = 6,
        Limiter = 7,
        GainOffset = 8,
        AchievedGainOffset = 9,
    }
}
