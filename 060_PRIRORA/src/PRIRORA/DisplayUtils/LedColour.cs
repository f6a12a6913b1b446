using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// The colour an LED shows for a value: the value's own colour, or the base colour where the
    /// value gives none.
    /// </summary>
    public static class LedColour
    {
        public static LedColourType GetDisplayColour(LedColourType colour, LedColourType baseColour)
        {
            return colour != LedColourType.NotSet ? colour : baseColour;
        }
    }
}
