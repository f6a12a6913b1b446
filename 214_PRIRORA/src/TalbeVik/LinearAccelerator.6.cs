/*
 * Maps an input range onto an output range and back with a piecewise curve: a straight middle
 * segment, optionally preceded and followed by quadratic ramps that each span a quarter of the
 * input range. The constructor builds the regions once, in ascending input order. GetOutputValue
 * evaluates the region containing the input, and GetInputValue inverts the region containing the
 * output. Each ramp meets the straight segment at the same value and slope, so the curve has no
 * kinks at the joints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    internal class LinearAccelerator
    {
        /// <summary>
        /// Share of the input range taken by each optional ramp; it is applied to a ramp even when
        /// the other ramp is unused.
        /// </summary>
        private const double RampFraction = 0.25;

        private double minInput;

        private double maxInput;

        private double minOutput;

        private double maxOutput;

        /// <summary>
        /// Regions are kept in ascending input order and lookups take the first match, so at a
        /// shared boundary the lower region is used; both regions give the same value there.
        /// </summary>
        private readonly List<MappingRegion> regions;

        /// <summary>
        /// Constructor to set linear accelerator working from inputs
        /// </summary>
        public LinearAccelerator(double minInput, double maxInput, double minOutput,
            double maxOutput, double minLinearOutput = Double.NaN, double maxLinearOutput = Double.NaN)
        {
            MinInput = minInput;
            MaxInput = maxInput;
            MinOutput = minOutput;
            MaxOutput = maxOutput;

            double inputDelta = MaxInput - MinInput;
            // NaN marks a ramp as unused; with neither ramp, one straight region spans the whole
            // range with no quadratic term.
            bool useMinLinear = !Double.IsNaN(minLinearOutput);
            bool useMaxLinear = !Double.IsNaN(maxLinearOutput);

            double linearInputLow, linearInputHigh, linearOutputLow;

            if (useMinLinear)
            {
                linearInputLow = MinInput + inputDelta * RampFraction;
                linearOutputLow = minLinearOutput;
            }
            else
            {
                linearInputLow = MinInput;
                linearOutputLow = MinOutput;
            }

            double linearOutputHigh;
            if (useMaxLinear)
            {
                linearInputHigh = MaxInput - inputDelta * RampFraction;
                linearOutputHigh = maxLinearOutput;
            }
            else
            {
                linearInputHigh = MaxInput;
                linearOutputHigh = MaxOutput;
            }

            // Slope of the straight segment, also passed to the ramps so the joints match.
            // Example: inputs 0..100, outputs 0..100, minLinear 20 and maxLinear 80 give a line
            // from (25,20) to (75,80), with m = 1.2 and A0 = -10.
            var m = (linearOutputHigh - linearOutputLow) / (linearInputHigh - linearInputLow);

            regions = new List<MappingRegion>();

            if (useMinLinear)
            {
                regions.Add(CreateMinRegion(MinInput, MinInput + inputDelta * RampFraction, MinOutput, minLinearOutput, m));
            }

            regions.Add(new MappingRegion()
            {
                MinInput = linearInputLow,
                MaxInput = linearInputHigh,
                MinOutput = linearOutputLow,
                MaxOutput = linearOutputHigh,
                A0 = linearOutputLow - m * linearInputLow,
                A1 = m,
                A2 = 0.0
            });

            if (useMaxLinear)
            {
                regions.Add(CreateMaxRegion(MaxInput - inputDelta * RampFraction, MaxInput, maxLinearOutput, MaxOutput,
                    m));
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

        private static MappingRegion CreateMaxRegion(double inputLow, double inputHigh,
            double outputLow, double outputHigh,
            double slope)
        {
            // Built as y = outputLow + slope·t + a2·t² with t = x − inputLow, so it leaves the
            // line at the same slope and reaches outputHigh at t = inputDelta; a1 and a0 expand it
            // into absolute x. Example: 75..100 and 80..100 with slope 1.2 give a2 = -0.016,
            // ending with slope 0.4.
            double inputDelta = inputHigh - inputLow;
            double a2 = ((outputHigh - outputLow) / inputDelta - slope) / inputDelta;
            double a1 = slope - 2.0 * inputLow * a2;
            double a0 = outputLow - inputLow * (a1 + inputLow * a2);
            return new MappingRegion()
            {
                MinInput = inputLow,
                MaxInput = inputHigh,
                MinOutput = outputLow,
                MaxOutput = outputHigh,
                A0 = a0,
                A1 = a1,
                A2 = a2
            };
        }

        private static MappingRegion CreateMinRegion(double inputLow, double inputHigh,
            double outputLow, double outputHigh,
            double slope)
        {
            // Built as y = outputLow + b1·t + a2·t² with t = x − inputLow, so it reaches
            // outputHigh at t = inputDelta with the line's slope there; a1 and a0 expand it into
            // absolute x. Example: 0..25 and 0..20 with slope 1.2 give b1 = 0.4 and a2 = 0.016.
            double inputDelta = inputHigh - inputLow;
            double slope1 = outputHigh - outputLow;
            var b1 = 2.0 * slope1 / inputDelta - slope;
            var a2 = (slope - slope1 / inputDelta) / inputDelta;
            var a1 = b1 - 2.0 * inputLow * a2;
            var a0 = outputLow - inputLow * (b1 - inputLow * a2);
            return new MappingRegion()
            {
                MinInput = inputLow, MaxInput = inputHigh, MinOutput = outputLow, MaxOutput = outputHigh, A0 = a0,
                A1 = a1, A2 = a2
            };
        }

        public double GetOutputValue(double inputValue)
        {
            PriroraAssert.Assert((MinInput <= inputValue));
            PriroraAssert.Assert((inputValue <= MaxInput));
            // Bounds are inclusive, so a joint matches the lower region first; NaN matches nothing
            // and falls to the null branch.
            MappingRegion region = regions.FirstOrDefault(r => (inputValue >= r.MinInput) && (inputValue <= r.MaxInput));
            var output = 0.0;
            if (region == null)
            {
                PriroraAssert.Assert(false, "LinearAccelerator.GetOutputValue: Error setting up mapping regions");
                output = MinOutput;
            }
            else
            {
                output = region.A2 * inputValue * inputValue + region.A1 * inputValue + region.A0;
            }

            // Results that overshoot a bound by less than 0.0001 are snapped to it; larger
            // overshoots are returned unchanged.
            if (output > MaxOutput)
            {
                if ((output - MaxOutput) < 0.0001) output = MaxOutput;
            }

            if (output < MinOutput)
                if ((MinOutput - output) < 0.0001) output = MinOutput;
            return output;
        }

        public double GetInputValue(double outputValue)
        {
            PriroraAssert.Assert((MinOutput <= outputValue));
            PriroraAssert.Assert((outputValue <= MaxOutput));
            // This lookup uses each region's output bounds, the reverse of GetOutputValue.
            MappingRegion mappingRegion = regions.FirstOrDefault(r => (outputValue >= r.MinOutput) && (outputValue <= r.MaxOutput));
            double input;
            if (mappingRegion == null)
            {
                PriroraAssert.Assert(false, "LinearAccelerator.GetInputValue: Error setting up mapping regions");
                input = MinInput;
            }
            else
            {
                // Only the straight region has a zero quadratic term.
                if (mappingRegion.A2.Equals(0.0))
                {
                    input = (outputValue - mappingRegion.A0) / mappingRegion.A1;
                }
                else
                {
                    // At the + root the slope 2·A2·x + A1 equals +sqrt(discriminant), so this root
                    // lies on the rising branch for both ramp shapes. Example: output 20 in the
                    // low ramp above gives (-0.4 + 1.2) / 0.032 = 25.
                    input = (-mappingRegion.A1 +
                             Math.Sqrt(mappingRegion.A1 * mappingRegion.A1 -
                                       4.0 * mappingRegion.A2 *
                                       (mappingRegion.A0 - outputValue))) /
                            (2.0 * mappingRegion.A2);
                }
            }

            if (input > MaxInput)
            {
                if ((input - MaxInput) < 0.0001) input = MaxInput;
            }

            if (input < MinInput)
                if ((MinInput - input) < 0.0001) input = MinInput;

            return input;
        }

        /// <summary>
        /// One piece of the curve, y = A2·x² + A1·x + A0 in absolute input units, with input bounds
        /// for forward lookup and output bounds for reverse lookup.
        /// </summary>
        private class MappingRegion
        {
            private double minOutput;

            private double maxOutput;

            private double minInput;

            private double maxInput;

            private double a0;

            private double a1;

            private double a2;

            public double MinOutput
            {
                get { return minOutput; }
                set { minOutput = value; }
            }

            public double MaxOutput
            {
                get { return maxOutput; }
                set { maxOutput = value; }
            }

            public double MinInput
            {
                get { return minInput; }
                set { minInput = value; }
            }

            public double MaxInput
            {
                get { return maxInput; }
                set { maxInput = value; }
            }

            public double A0
            {
                get { return a0; }
                set { a0 = value; }
            }

            public double A1
            {
                get { return a1; }
                set { a1 = value; }
            }

            public double A2
            {
                get { return a2; }
                set { a2 = value; }
            }
        }
    }
}
