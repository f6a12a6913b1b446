/*
 * Maps a percentage onto an integer range with rounding, and maps integers or booleans back to
 * percentages.
 */
using PRIRORA.OscControl.Interfaces;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.OscControl.Assigner
{
    internal class IntPercentageTranslator : Singleton<IntPercentageTranslator>, ITranslatesOscValues<double, int>
    {
        public object Translate(double input, int min, int max)
        {
            var range = max - min;
            // Convert.ToInt32 rounds half to even, so 25 in 0 to 10 gives 2.5, which becomes 2.
            // The cap guards only the top, and NaN or values below int.MinValue throw
            // OverflowException.
            return Convert.ToInt32(Math.Min(input / 100.0 * range + min, int.MaxValue));
        }

        public double ReverseTranslate(object input, int min, int max)
        {
            if (input is bool boolInput)
            {
                // True maps to max and false to min, then the int branch below runs.
                return ReverseTranslate(boolInput ? max : min, min, max);
            }

            if (input is int intInput)
            {
                // When min equals max the range is 0, and the division gives infinity or NaN
                // instead of throwing.
                var range = max - min;
                // This uses floating-point arithmetic, so the result keeps its fraction.
                // For example, 1 in 0 to 3 gives about 33.33.
                return (intInput - min) * 100.0 / range;
            }

            return double.NaN;
        }
    }
}
