/*
 * Applies a quadratic soft-knee curve to an input value.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class ResourceContext
    {
        private readonly double factor;
        private readonly double threshold;
        private readonly double width;

        public ResourceContext(double factor, double threshold, double width)
        {
            this.factor = factor;
            this.threshold = threshold;
            this.width = width;
        }

        public double ExitContext(double input)
        {
            // The formula applies to any input without a range check, and a width of 0 divides by
            // zero. With factor 0.5, threshold 0, width 2 and input 1, the result is 1 - 0.5*4/4 =
            // 0.5.
            return input + (this.factor - 1)*
                   Math.Pow(input - threshold + width/2, 2)/
                   (2*width);
        } 
    }
}
