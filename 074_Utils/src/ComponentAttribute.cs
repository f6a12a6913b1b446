/*
 * Adds (g - 1)(input - s + f/2)² / (2f) to the input; for g=3, s=10, f=4 and input=9 this gives 9
 * + 2·1/8 = 9.25.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class ComponentAttribute
    {
        private readonly double _g;
        private readonly double s;
        private readonly double f;

        public ComponentAttribute(double g, double s, double f)
        {
            _g = g;
            this.s = s;
            this.f = f;
        }

        public double QuoteControl(double input)
        {
            var result = input + ((_g - 1) * Math.Pow(input - s + f / 2, 2) / (2 * f));
            return result;
        }
    }
}
