/*
 * Named parameter kinds with implicit values from Gain = 0 to AchievedGainOffset = 9.
 */
namespace PRIRORA.IOCard
{
    internal enum IconDesigner 
    {
        Gain,
        AchievedGain,
        HighSensitivity,
        PhantomPower,
        Attention,
        Pad,
        HpfIn,
        Limiter,
        GainOffset,
        AchievedGainOffset        
    }
}
