/*
 * Turns readings from the meter slots of an assigned meter into one number. Refresh reads each
 * entry through MeterSlots, converts the raw value by ConversionMethod, subtracts Offset and folds
 * the results into Value by Min or Max. NullValue serves both as the fallback for NaN readings and
 * as the starting point of that fold, so it also acts as a bound. Reset and the constructor set
 * Value to NullValue without reading any slot.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using static PRIRORA.DisplayUtils.MeterFormatConverter;

namespace PRIRORA.MeterSlotsLib
{
    public class MeteredValue
    {
        public enum MultiSlotCombinationMethod
        {
            Min = 0, //minimum of multiple meter slots
            Max, //maximum of multiple meter slots
        }

        public enum SlotValueConversionMethod
        {
            None = 0, //no conversion; use as is
            LinearToDb, //convert from linear amplitude to dB
            PowerToLoudness, //convert from power ratio to LUFS or LKFS
            NaturalLogToDb, //convert from ln(x) to dB
        }

        public MeteredValue()
        {
            Reset();
        }

        public SingleMeterBarInfo MeterInfo
        {
            get; set;
        }
        public double NullValue
        {
            get; set;
        }
        public double Offset
        {
            get; set;
        }
        public SlotValueConversionMethod ConversionMethod
        {
            get;set;
        }
        public MultiSlotCombinationMethod CombinationMethod
        {
            get;set;
        }
        public double Value
        {
            get; private set;
        }

        private double PostProcessSlotValue(double slotValue)
        {
            switch (ConversionMethod)
            {
                case SlotValueConversionMethod.LinearToDb:
                    // An amplitude of 0.5 gives about -6.02 dB; zero gives negative infinity.
                    return 20 * Math.Log10(slotValue);
                case SlotValueConversionMethod.PowerToLoudness:
                    // A power ratio of 1 gives -0.691.
                    return -0.691 + 10 * Math.Log10(slotValue);
                case SlotValueConversionMethod.NaturalLogToDb:
                    // Equals 20*log10(e^x): a slot value of ln 10, about 2.303, gives 20 dB.
                    return 20 * slotValue/Math.Log(10);
                case SlotValueConversionMethod.None:
                default:
                    return slotValue;
            }
        }

        //update actual value
        public void Refresh()
        {
            //initial results?
            double selectedResult = NullValue;

            //get assigned meter
            SingleMeterBarInfo meterInfo = MeterInfo;
            if (meterInfo != null && meterInfo.MeterEntries != null)
            {
                //get values from all meter slots
                foreach (MeterEntry meterEntry in MeterInfo.MeterEntries)
                {
                    //get raw value
                    double rawValue = MeterSlots.GetRawMeterValue(meterEntry);
                    
                    //check for NaNs
                    double result;

                    // A NaN reading becomes NullValue, which never replaces the running result
                    // because that result starts at NullValue. A conversion that itself returns
                    // NaN is also never selected, since comparisons with NaN are false.
                    if (Double.IsNaN(rawValue))
                    {
                        result = NullValue;
                    }
                    else
                    {
                        //convert value
                        result = PostProcessSlotValue(rawValue);

                        //apply offset
                        result -= Offset;
                    }

                    //select result
                    switch (CombinationMethod)
                    {
                        case MultiSlotCombinationMethod.Min:
                            // Only results below NullValue can win, so with no entries Value stays
                            // NullValue. Example: with NullValue 0, results -6 and -12 give -12.
                            if (result < selectedResult)
                            {
                                selectedResult = result;
                            }
                            break;
                        case MultiSlotCombinationMethod.Max:
                            if (result > selectedResult)
                            {
                                selectedResult = result;
                            }
                            break;
                    }
                }
            }

            //save selected value
            Value = selectedResult;
        }

        public void Reset()
        {
            // The constructor calls this before NullValue is set, so a new instance starts at 0.
            // Changing NullValue later leaves Value unchanged until Reset or Refresh runs.
            Value = NullValue;
        }
    }
}
