/*
 * Quadratic remap f(x) = x + (factor - 1)(x - center + width/2)^2 / (2 width): at x = center -
 * width/2 it equals x with slope 1, and its slope grows linearly to factor at center + width/2.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class StubSite
    {
        private readonly double factor;
        private readonly double center;
        private readonly double width;

        public StubSite(double factor, double center, double width)
        {
            this.factor = factor;
            this.center = center;
            this.width = width;
        }

        public double ResolveCommand(double x)
        {
            // With factor 3, center 0 and width 2, x = 1 gives 1 + 2*4/4 = 3; a width of 0 divides
            // by zero.
            return x + (factor - 1)* Math.Pow(x - center + width / 2, 2) /
                   (2 * width);
        }
    }
}
