/*
 * Converts doubles to floats and back without scaling; min and max are ignored in both directions.
 */
using PRIRORA.OscControl.Interfaces;
using PRIRORA.UtilsLib;

namespace PRIRORA.OscControl.Assigner
{
    internal class FloatDoubleStraightThroughTranslator : Singleton<FloatDoubleStraightThroughTranslator>, ITranslatesOscValues<double, float>
    {
        public object Translate(double input, float min, float max)
        {
            float result;

            // Out-of-range values clamp to the float limits, so 1e40 becomes float.MaxValue. NaN
            // fails both comparisons and is cast to float NaN.
            if (input > float.MaxValue)
            {
                result = float.MaxValue;
            }
            else if (input < float.MinValue)
            {
                result = float.MinValue;
            }
            else
            {
                result = (float)input;
            }

            return result;
        }

        public double ReverseTranslate(object input, float min, float max)
        {
            if (input is float floatInput)
            {
                return floatInput;
            }

            // Any input that is not a float, including a boxed double or a bool, gives NaN.
            return double.NaN;
        }
    }
}
