/*
 * Gives its base a metered value with a null sentinel of -99999.0, conversion None, and Max
 * combination across slots.
 */
using PRIRORA.MeterSlotsLib;

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    public class TfAnalyserDelayTextMeter : TextMeter
    {
        public TfAnalyserDelayTextMeter() : base(new MeteredValue {
            NullValue = -99999.0,
            ConversionMethod = MeteredValue.SlotValueConversionMethod.None,
            CombinationMethod = MeteredValue.MultiSlotCombinationMethod.Max
        })
        {
        }
    }
}
