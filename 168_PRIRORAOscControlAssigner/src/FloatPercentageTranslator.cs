/*
 * Maps a percentage from 0 to 100 onto a float range, and maps floats or booleans back to
 * percentages.
 */
using PRIRORA.OscControl.Interfaces;
using PRIRORA.UtilsLib;
using System;

namespace PRIRORA.OscControl.Assigner
{
    internal class FloatPercentageTranslator : Singleton<FloatPercentageTranslator>, ITranslatesOscValues<double, float>
    {
        public object Translate(double input, float min, float max)
        {
            var range = max - min;
            // For example, 50 with min 10 and max 30 gives 50/100*20+10 = 20. Only the upper end
            // is capped.
            return (float)Math.Min(input / 100.0 * range + min, float.MaxValue);
        }

        public double ReverseTranslate(object input, float min, float max)
        {
            if (input is bool boolInput)
            {
                // True maps to max and false to min, giving 100 and 0.
                return ReverseTranslate(boolInput ? max : min, min, max);
            }

            if (input is float floatInput)
            {
                var range = max - min;
                // When min equals max, the float division gives infinity, or NaN for 0/0.
                return (floatInput - min) * 100.0f / range;
            }

            return double.NaN;
        }
    }
}
