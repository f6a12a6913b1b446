/*
 * Maps an input range onto an output range through a list of regions, each evaluated as A2·x² +
 * A1·x + A0. With no spec values there is one straight line from (MinInput, MinOutput) to
 * (MaxInput, MaxOutput). A spec minimum turns the first quarter of the input into a quadratic from
 * MinOutput to specMin that meets the middle line with the line's own slope, and a spec maximum
 * does the same for the last quarter. UncheckAssembly evaluates forward and IncreaseSolution
 * solves the quadratic backward; both use the first region containing the value and snap results
 * lying within 0.0001 outside the bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    class ControlSymbolSite
    {
        /// <summary>
        /// Share of the input range given to each curved end region; 0.25 of 0 to 100 is 25.
        /// </summary>
        private const double AccelerationFraction = 0.25;

        private class MappingRegion
        {
            public double A0 { get; set; }
            public double A1 { get; set; }
            public double A2 { get; set; }

            public double MinInput { get; set; }
            public double MaxInput { get; set; }
            public double MinOutput { get; set; }
            public double MaxOutput { get; set; }
        }

        private double minInput;
        private double maxInput;
        private double minOutput;
        private double maxOutput;

        private readonly List<MappingRegion> regions;

        public ControlSymbolSite(double minInput, double maxInput, double minOutput, double maxOutput, double specMin = double.NaN, double specMax = double.NaN)
        {
            MinInput = minInput;
            MaxInput = maxInput;
            MinOutput = minOutput;
            MaxOutput = maxOutput;
            var inputRanger = MaxInput - MinInput;

            var specMinDefined = !double.IsNaN(specMin);
            var specMaxDefined = !double.IsNaN(specMax);

            // Worked example: inputs and outputs 0 to 100 with specMin 30 and specMax 70 give a
            // middle line from (25, 30) to (75, 70).
            var inMin = specMinDefined ? MinInput + inputRanger * AccelerationFraction : MinInput;
            var inMax = specMaxDefined ? MaxInput - inputRanger * AccelerationFraction : MaxInput;
            var outMin = specMinDefined ? specMin : MinOutput;
            var outMax = specMaxDefined ? specMax : MaxOutput;
            // Slope of the middle line, 0.8 in that example; both end regions take it so the joins
            // have no kink.
            var outRange = (outMax - outMin) / (inMax - inMin);

            regions = new List<MappingRegion>();
            if (specMinDefined)
            {
                regions.Add(CreateStartRegion(MinInput, MinInput + inputRanger * AccelerationFraction, MinOutput, specMin, outRange));
            }

            regions.Add(new MappingRegion {
                MinInput = inMin,
                MaxInput = inMax,
                MinOutput = outMin,
                MaxOutput = outMax,
                A0 = outMin - outRange * inMin,
                A1 = outRange,
                A2 = 0
            });

            if (specMaxDefined)
            {
                regions.Add(CreateEndRegion(MaxInput - inputRanger * AccelerationFraction, MaxInput, specMax, MaxOutput, outRange));
            }
        }

        public double MinInput
        {
            get { return minInput; }
            private set { minInput = value; }
        }

        public double MaxInput
        {
            get { return maxInput; }
            private set { maxInput = value; }
        }

        public double MinOutput
        {
            get { return minOutput; }
            private set { minOutput = value; }
        }

        public double MaxOutput
        {
            get { return maxOutput; }
            private set { maxOutput = value; }
        }

        private static MappingRegion CreateEndRegion(double inMin, double inMax, double outMin, double outMax, double slope)
        {
            var inRange = inMax - inMin;
            // Builds outMin + slope·(x - inMin) + val0·(x - inMin)², which starts at outMin with
            // the middle slope and ends exactly at outMax; expanding it gives A2, A1 and A0. In
            // the example val0 is 0.016, so the gradient rises to 1.6 at input 100.
            var val0 = ((outMax - outMin) / inRange - slope) / inRange;
            var val1 = slope - 2.0 * inMin * val0;
            var val2 = outMin - inMin * (val1 + inMin * val0);

            return new MappingRegion {
                MinInput = inMin,
                MaxInput = inMax,
                MinOutput = outMin,
                MaxOutput = outMax,
                A0 = val2,
                A1 = val1,
                A2 = val0
            };
        }

        private static MappingRegion CreateStartRegion(double inMin, double inMax, double outMin, double outMax, double slope)
        {
            var inRange = inMax - inMin;
            var outRange = outMax - outMin;
            // Builds outMin + val0·(x - inMin) + val1·(x - inMin)², whose gradient reaches the
            // given slope at inMax. In the example val0 is 1.6 and val1 is -0.016, giving A2
            // -0.016, A1 1.6 and A0 0, so input 25 maps to 30.
            var val0 = 2.0 * outRange / inRange - slope;
            var val1 = (slope - outRange / inRange) / inRange;
            var val2 = val0 - 2.0 * inMin * val1;
            var val3 = outMin - inMin * (val0 - inMin * val1);

            return new MappingRegion {
                MinInput = inMin,
                MaxInput = inMax,
                MinOutput = outMin,
                MaxOutput = outMax,
                A0 = val3,
                A1 = val2,
                A2 = val1
            };
        }

        public double UncheckAssembly(double input)
        {
            PriroraAssert.Assert(MinInput <= input);
            PriroraAssert.Assert(input <= MaxInput);

            // Region ranges share their boundary inputs; the earlier region is taken there, and
            // both give the same value at the join.
            var range = regions.FirstOrDefault(r
                => input >= r.MinInput && input <= r.MaxInput);
            double result;
            if (range == null)
            {
                PriroraAssert.Assert(false, "LinearAccelerator.GetOutputValue: Error setting up mapping regions");
                result = MinOutput;
            }
            else
            {
                result = range.A2 * input * input + range.A1 * input + range.A0;
            }

            // Removes rounding drift just past the limits; larger overshoots are returned
            // unchanged.
            if (result > MaxOutput && result - MaxOutput < 0.0001)
                result = MaxOutput;
            if (result < MinOutput && MinOutput - result < 0.0001)
                result = MinOutput;
            return result;
        }

        public double IncreaseSolution(double output)
        {
            PriroraAssert.Assert(MinOutput <= output);
            PriroraAssert.Assert(output <= MaxOutput);

            var range = regions.FirstOrDefault(r
                => output >= r.MinOutput && output <= r.MaxOutput);
            double result;
            if (range == null)
            {
                PriroraAssert.Assert(false, "LinearAccelerator.GetInputValue: Error setting up mapping regions");
                result = MinInput;
            }
            else
            {
                // Takes the root with +√. For output 30 in the example's start region the
                // discriminant is 2.56 - 1.92 = 0.64, so (-1.6 + 0.8) / -0.032 gives back 25.
                result = range.A2.Equals(0)
                    ? (output - range.A0) / range.A1
                    : (-range.A1 + Math.Sqrt(range.A1 * range.A1 - 4 * range.A2 * (range.A0 - output))) / (2 * range.A2);
            }

            if (result > MaxInput && result - MaxInput < 0.0001)
                result = MaxInput;
            if (result < MinInput && MinInput - result < 0.0001)
                result = MinInput;
            return result;
        }
    }
}
