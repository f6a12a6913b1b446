/*
 * Nests ParameterId inside partial class Dac, numbering Gain zero and AchievedGain one.
 */
namespace PRIRORA.IOCard
{
  internal partial class Dac
  {
  internal enum ParameterId
  {
    Gain = 0,
    AchievedGain = 1
  }
  }
}
