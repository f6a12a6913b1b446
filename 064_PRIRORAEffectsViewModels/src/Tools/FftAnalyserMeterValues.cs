/*
 * Reads a range of raw DSP meter slots for the centre-left and right channels, converts each to
 * decibels and stores them in the per-display arrays from GetDbValues, together with a
 * right-minus-left difference. ReadMeters calls ReadSlotValue for each slot and falls back to each
 * display's reset value when a channel is absent or a result is NaN.
 */
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using System;
using Effects.ViewModels;

namespace PRIRORA.Effects.ViewModels.Tools
{
    public class FftAnalyserMeterValues : FftAnalyserValues
    {
        public FftAnalyserMeterValues()
        {
        }

        /// <summary>
        /// Slot n of a channel is read at the first meter's number plus n, with the same meter
        /// type. A missing first meter gives null instead of a read.
        /// </summary>
        private double? ReadSlotValue(MeterEntry? firstMeter, int slot)
        {
            return !firstMeter.HasValue
                ? (double?)null
                : MeterSlots.GetRawDspMeterValueByIndex(firstMeter.Value.MeterNum + slot, (int)firstMeter.Value.MeterType);
        }

        /// <summary>
        /// Both bounds are inclusive and are used directly as indices into the dB arrays.
        /// </summary>
        public void ReadMeters(MeterEntry? firstMeterCentreLeft, MeterEntry? firstMeterRight, int firstSlot, int lastSlot)
        {
            for (var slot = firstSlot; slot <= lastSlot; slot++)
            {
                var slotVal_CentreLeft = ReadSlotValue(firstMeterCentreLeft, slot);
                var slotVal_Right = ReadSlotValue(firstMeterRight, slot);

                var slotVal_converter = new[]
                {
                    new DisplayAndSlotValue<FftAnalyserDisplay, double?>(FftAnalyserDisplay.CentreLeft, slotVal_CentreLeft),
                    new DisplayAndSlotValue<FftAnalyserDisplay, double?>(FftAnalyserDisplay.Right, slotVal_Right)
                };

                foreach (var converter in slotVal_converter)
                {
                    var data = GetDbValues(converter.Display);

                    if (converter.SlotVal.HasValue)
                    {
                        // 20·log10 turns a linear amplitude into dB, so 0.1 becomes −20. An input
                        // of 0 gives negative infinity, which is kept, and a negative input gives
                        // NaN.
                        var dbVal = 20.0 * Math.Log10(converter.SlotVal.Value);
                        // initial val is NaN
                        if(Double.IsNaN(dbVal))
                        {
                            dbVal = s_resetVals[converter.Display];
                        }
                        data[slot] = dbVal;
                    }
                    else
                    {
                        data[slot] = s_resetVals[converter.Display];
                    }
                }

                var data6 = GetDbValues(FftAnalyserDisplay.RightLeftDifference);

                if (slotVal_CentreLeft.HasValue && slotVal_Right.HasValue)
                {
                    double diffVal;
                    // Zero inputs are handled here because infinity minus infinity would be NaN.
                    // When both are zero the difference is 0.
                    if (slotVal_CentreLeft.Equals(0.0))
                    {
                        diffVal = slotVal_Right.Equals(0.0) ? 0.0 : Double.PositiveInfinity;
                    }
                    else
                    {
                        // For example, Right 1.0 and CentreLeft 0.1 give 20·(0 − (−1)) = 20 dB.
                        diffVal = slotVal_Right.Equals(0.0)
                            ? Double.NegativeInfinity
                            : 20.0 * (Math.Log10(slotVal_Right.Value) - Math.Log10(slotVal_CentreLeft.Value));
                    }

                    // initial val is NaN
                    if(Double.IsNaN(diffVal))
                    {
                        diffVal = s_resetVals[FftAnalyserDisplay.RightLeftDifference];
                    }
                    data6[slot] = diffVal;
                }
                else
                {
                    // The difference needs both channels, so the reset value is stored when either
                    // is missing.
                    data6[slot] = s_resetVals[FftAnalyserDisplay.RightLeftDifference];
                }
            }
        }
    }
}
