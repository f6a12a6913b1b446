/*
 * Maps SampleRate values to rates in hertz through a table indexed by the enum's integer value,
 * converts a hertz value back by searching that table, and builds display legends.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    public static class SampleRateHelper
    {
        static readonly double[] s_rate = new double[]
        {
            1.0, // dummy
            48000.0, 
            96000.0, 
            32000.0, 
            38400.0, 
            44100.0, 
            64000.0, 
            88200.0, 
            176400.0, 
            192000.0
        };

        public static double Rate(this SampleRate sampleRate)
        {
            // There is no bounds check, so an enum value outside the table's ten entries throws
            // IndexOutOfRangeException.
            return s_rate[(int)sampleRate];
        }

        public static SampleRate? ConvertToSampleRate(double rateInHz)
        {
            for (int i = 0; i < s_rate.Length; i++)
                if (Math.Abs(s_rate[i] - rateInHz) <= double.Epsilon)
                    return (SampleRate?)i;
            return null;
        }

        public static string[] ToLegends(this SampleRate sampleRate)
        {
            if (sampleRate == SampleRate._None_)
				return new string[] { "None" };
            else
                return new string[] { sampleRate.ToShortDescription(),
                                        sampleRate.ToDescription() };

        }
    }
}
