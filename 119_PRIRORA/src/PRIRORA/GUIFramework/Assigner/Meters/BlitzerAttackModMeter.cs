/*
 * Configures the shared LED meter to use unconverted slot values combined by maximum, and maps
 * each reading to between 0 and 4 lit LEDs.
 */
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public class BlitzerAttackModMeter : BlitzerLedMeter
    {
        public BlitzerAttackModMeter() : base(new MeteredValue {
            ConversionMethod = MeteredValue.SlotValueConversionMethod.None,
            CombinationMethod = MeteredValue.MultiSlotCombinationMethod.Max,
            NullValue = 0
        })
        { }

        /// <summary>
        /// Thresholds are checked from the highest down, so 12.0 fails 19.34 and 14.51, passes 9.67
        /// and lights 2 LEDs.
        /// </summary>
        protected override int GetNumLedsToLight(double value)
        {
            if (value >= 19.34)
                return 4;
            if (value >= 14.51)
                return 3;
            if (value >= 9.67)
                return 2;
            if (value >= 4.84)
                return 1;
            return 0;
        }
    }
}
