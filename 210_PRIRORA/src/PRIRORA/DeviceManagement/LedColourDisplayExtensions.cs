using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement
{
  /// <summary>
  /// The colour an LED shows for a value: the value's own colour, or the function's base colour
  /// where the value gives none.
  /// </summary>
  public static class LedColourDisplayExtensions
  {
    public static LedColourType GetDisplayColour(this LedColourType colour, LedColourType baseColour)
    {
      return colour != LedColourType.NotSet ? colour : baseColour;
    }
  }
}
