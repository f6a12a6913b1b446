/*
 * Holds the slope, threshold and knee width of a quadratic knee curve and maps each input through
 * it.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class BuilderManager
    {
        private readonly double slope;
        private readonly double threshold;
        private readonly double kneeWidth;

        public BuilderManager(double slope,
            double threshold,
            double kneeWidth)
        {
            this.slope = slope;
            this.threshold = threshold;
            this.kneeWidth = kneeWidth;
        }

        public double ProcessToolbar(double input)
        {
            // Adds (slope−1)(input−threshold+kneeWidth/2)²/(2·kneeWidth) to the input, so at input
            // = threshold−kneeWidth/2 the output equals the input; a kneeWidth of zero gives an
            // infinite or NaN result.
            return input + 
                ((slope - 1)*Math.Pow((input - threshold + kneeWidth/2), 2))/(2*kneeWidth);
        }
    }
}
