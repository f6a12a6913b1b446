/*
 * Ten explicitly numbered values, zero through nine, fixed by assignment.
 */
namespace PRIRORA.IOCard
{
  enum PluginContext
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
    AchievedGainOffset = 9
  }
}
