using System;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    public static class ProcessingBlockUtils
    {
        /// <summary>
        /// ln 10, cached for DBToLn.
        /// </summary>
        private static readonly double LogFactor = Math.Log(10);
      
        /// <summary>Converts decibel value to gain</summary>
        /// <param name="dbValue">The db value to convert</param>
        /// <returns>The gain</returns>
        public static double DBToGain(double dbValue)
        {
            // Anything below -85 dB is treated as silence and returns exactly 0. -85 dB itself
            // still gives about 5.6e-5.
            if (dbValue < -85)
            {
                return 0;
            }
            // 0 dB gives 1, -6 dB about 0.501, +20 dB gives 10.
            return Math.Pow(10, dbValue / 20.0);
        }

        /// <summary>
        /// Convert dbValue to ln (x => ln(x))
        /// </summary>
        public static double DBToLn(double dbVal)
        {
            // ln of the linear gain, dB·ln10/20, with no silence floor. 20 dB gives ln 10 ≈ 2.303.
            return LogFactor * (dbVal / 20);
        }

        /// <summary>
        /// Converts a time in milliseconds to a DSP attack or release value.
        /// Approximation works for low values.
        /// </summary>
        /// <param name="time">Attack or release time in milliseconds.</param>
        /// <param name="sampleRate">The sample rate</param>
        /// <returns>DSP value for the attack or release time</returns>
        public static double AttackReleaseDspVal(double time, double sampleRate, bool useApproximation = true)
        {
            // Time in samples. 10 ms at 48000 Hz gives 480.
            double arTime = (0.001 * time) * sampleRate;
            // Zero time gives 1, an instant step. For 480 samples both forms give about 0.00208.
            // The approximation exceeds 1 below one sample.
            double result = arTime.Equals(0) ? 1 : useApproximation ? (1 / arTime) : (1 - Math.Exp(-1 / arTime));
            // Clamp to [0,1]. Negative times come out negative in both forms and end up at 0.
            return result.RangeLimit(0, 1);
        }

        /// <summary>
        /// Converts an input range in octaves to a linear output range
        /// </summary>
        public static double OctaveToLinear(double octaves)
        {
            // 1 octave gives 2, -1 gives 0.5, 3 gives 8.
            return Math.Pow(2, octaves);
        }

        /// <summary>
        /// Simple conversion - degrees to rads
        /// </summary>
        public static double DegreesToRadians(double degrees)
        {
            return (Math.PI * degrees) / 180;
        }

        /// <summary>
        /// GetLowFlatFreq
        /// Determines the frequency at which the response curve becomes flat.
        /// </summary>
        /// <param name="minFreq">A double that defines the frequency at which the lower flat region
        ///  of the response of the HPF starts to roll off.
        /// </param>
        /// <returns>A double that gives the lowest frequency for which the response is flat.</returns>
        public static double GetLowFlatFreq(double minFreq)
        {
            // 5% below: 20 Hz gives 19 Hz.
            return minFreq * 0.95;
        }

        /// <summary>
        /// Similar to GetLowFlatFreq(). 
        /// Determines the frequency at which the response curve becomes flat.
        /// </summary>
        /// <param name="maxFreq">A double that defines the frequency at which the upper flat region
        /// of the response curve starts to roll off.
        /// </param>
        /// <returns>A double that gives the highest frequency for which the response is flat.</returns>
        public static double GetHighFlatFreq(double maxFreq)
        {
            // 5% above: 20000 Hz gives 21000 Hz.
            return maxFreq * 1.05;
        }
    }
}
