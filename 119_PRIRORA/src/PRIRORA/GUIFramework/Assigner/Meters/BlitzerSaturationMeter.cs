/*
 * Same LED meter setup as the attack-mod meter, with unconverted slot values combined by maximum,
 * differing only in the four thresholds.
 */
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public class BlitzerSaturationMeter : BlitzerLedMeter
    {
        public BlitzerSaturationMeter() : base(new MeteredValue {
            ConversionMethod = MeteredValue.SlotValueConversionMethod.None,
            CombinationMethod = MeteredValue.MultiSlotCombinationMethod.Max,
            NullValue = 0
        })
        { }

        /// <summary>
        /// The first threshold met from the top wins: a value of 0.3 passes 0.279… but not 0.451…,
        /// lighting 2 LEDs, while anything under 0.114… lights none.
        /// </summary>
        protected override int GetNumLedsToLight(double value)
        {
            if (value >= 0.5997910762555095)
                return 4;
            if (value >= 0.4518559443749224)
                return 3;
            if (value >= 0.2792543841237338)
                return 2;
            if (value >= 0.1140249787561168)
                return 1;
            return 0;
        }
    }
}
