/*
 * Stateless helpers that map a value from an input range onto an output range along different
 * curves: linear, geometric and its inverse, a power law, and a power law mirrored about the
 * midpoint. None of them clamps to the range.
 */
using System;

namespace PRIRORA.TalbeVik.Laws
{
    public static class ValueInterpolation
    {
        public static double LinearScale(double inputValue
                                         , double minInputValue
                                         , double maxInputValue
                                         , double minOutputValue
                                         , double maxOutputValue)
        {
            // t is the fraction along the input range, so 250 in 0..1000 gives 0.25. Equal input
            // bounds give infinity or NaN under double arithmetic.
            double t = (inputValue - minInputValue) / (maxInputValue - minInputValue);
            return minOutputValue + t * (maxOutputValue - minOutputValue);
        }

        public static double LinToLogScale(double inputValue
                                           , double minInputValue
                                           , double maxInputValue
                                           , double minOutputValue
                                           , double maxOutputValue)
        {
            double t = (inputValue - minInputValue) / (maxInputValue - minInputValue);
            // Geometric interpolation: output 1..100 at t = 0.5 gives 1*100^0.5 = 10. Both bounds
            // must be nonzero and of the same sign.
            return minOutputValue * Math.Pow(maxOutputValue / minOutputValue, t);
        }

        public static double LogToLinScale(double inputValue
                                           , double minInputValue
                                           , double maxInputValue
                                           , double minOutputValue
                                           , double maxOutputValue)
        {
            // Inverse of LinToLogScale: input 10 in 1..100 gives log base 100 of 10 = 0.5, which
            // is then mapped linearly.
            double t = Math.Log(inputValue / minInputValue, maxInputValue / minInputValue);
            return minOutputValue + t * (maxOutputValue - minOutputValue);
        }

        public static double ExponentScale(double inputValue
                                           , double minInputValue
                                           , double maxInputValue
                                           , double minOutputValue
                                           , double maxOutputValue
                                           , double exponent)
        {
            double t = (inputValue - minInputValue) / (maxInputValue - minInputValue);
            // Exponent 2 turns t = 0.5 into 0.25. Math.Pow returns NaN when t is negative, that is
            // for inputs below the minimum, and the exponent is not a whole number.
            return minOutputValue + (Math.Pow(t, exponent) * (maxOutputValue - minOutputValue));
        }

        public static double SymmetricExponentScale(double inputValue
                                                    , double minInputValue
                                                    , double maxInputValue
                                                    , double minOutputValue
                                                    , double maxOutputValue
                                                    , double exponent)
        {
            double inputValueMean = (minInputValue + maxInputValue) / 2;
            double outputValueMean = (minOutputValue + maxOutputValue) / 2;
            // The distance from the input mean is scaled over 0..inputValueMean onto
            // 0..outputValueMean, then added to or subtracted from the output mean, so the curve
            // mirrors about the midpoint. With input 0..1000, output 0..100 and exponent 2, input
            // 750 gives t = 250/500 = 0.5 and 0.25*50 = 12.5, so 62.5, while input 250 gives 37.5.
            double normalizedOutput = ExponentScale(Math.Abs(inputValue - inputValueMean)
                                                    , 0
                                                    , inputValueMean
                                                    , 0
                                                    , outputValueMean
                                                    , exponent);
            return inputValue > inputValueMean
                       ? outputValueMean + normalizedOutput
                       : outputValueMean - normalizedOutput;
        }
    }
}
