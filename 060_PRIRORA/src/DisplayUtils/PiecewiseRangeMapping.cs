/*
 * Maps an input range onto an output range through a straight middle segment, with an optional
 * quadratic knee at either end that spans a quarter of the input range. The constructor builds an
 * ordered list of regions, each with its bounds and the coefficients of A2·x² + A1·x + A0.
 * MapInputToOutput evaluates the region that holds the input, MapOutputToInput solves it
 * backwards, and both snap near-miss results onto the range ends. Each knee passes through its end
 * points and meets the middle line at that line's slope, so neither join has a corner.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils
{
    internal class PiecewiseRangeMapping
    {
        #region Fields

        /// <summary>
        /// Share of the input range each knee covers; with inputs 0 to 100 a lower knee spans 0 to
        /// 25.
        /// </summary>
        private const double KneeFraction = 0.25;
        /// <summary>
        /// Results that overshoot an output or input end by less than this are snapped onto that
        /// end.
        /// </summary>
        private const double Tolerance = 0.0001;
        private double minInput;
        private double maxInput;
        private double minOutput;
        private double maxOutput;

        /// <summary>
        /// Held in ascending input order: lower knee if any, the line, then upper knee if any.
        /// Lookups take the first match, so a shared boundary falls to the earlier region, which
        /// gives the same value there.
        /// </summary>
        private readonly List<MappingRegion> regions;

        #endregion

        #region Constructors

        /// <summary>
        /// Passing NaN for a knee output leaves that knee out, and the line then runs to that end
        /// of the range. Example: inputs 0 to 100, outputs 0 to 100, lower knee output 40 and no
        /// upper knee give a line from (25, 40) to (100, 100) with slope 0.8, plus a lower knee
        /// from (0, 0) to (25, 40).
        /// </summary>
        public PiecewiseRangeMapping(double minInput, double maxInput, double minOutput, double maxOutput, double lowerKneeOutput = double.NaN, double upperKneeOutput = double.NaN)
        {
            MinInput = minInput;
            MaxInput = maxInput;
            MinOutput = minOutput;
            MaxOutput = maxOutput;
            var inputRange = MaxInput - MinInput;
            bool hasLowerKnee = !double.IsNaN(lowerKneeOutput);
            bool hasUpperKnee = !double.IsNaN(upperKneeOutput);

            double linearMinInput, linearMaxInput, linearMinOutput;
            if (hasLowerKnee)
            {
                linearMinInput = MinInput + inputRange * KneeFraction;
                linearMinOutput = lowerKneeOutput;
            }
            else
            {
                linearMinInput = MinInput;
                linearMinOutput = MinOutput;
            }

            double linearMaxOutput;
            if (hasUpperKnee)
            {
                linearMaxInput = MaxInput - inputRange * KneeFraction;
                linearMaxOutput = upperKneeOutput;
            }
            else
            {
                linearMaxInput = MaxInput;
                linearMaxOutput = MaxOutput;
            }

            var slope = (linearMaxOutput - linearMinOutput) /
                    (linearMaxInput - linearMinInput);
            regions = new List<MappingRegion>();

            if (hasLowerKnee)
            {
                regions.Add(CreateLowerRegion(MinInput, MinInput + inputRange * KneeFraction, MinOutput, lowerKneeOutput, slope));
            }

            regions.Add(new MappingRegion
            {
                MinInput = linearMinInput,
                MaxInput = linearMaxInput,
                MinOutput = linearMinOutput,
                MaxOutput = linearMaxOutput,
                A0 = linearMinOutput - slope * linearMinInput,
                A1 = slope,
                A2 = 0
            });

            if (hasUpperKnee)
            {
                regions.Add(CreateUpperRegion(MaxInput - inputRange * KneeFraction, MaxInput, upperKneeOutput, MaxOutput, slope));
            }
        }

        #endregion

        #region Properties

        public double MinInput
        {
            get => minInput;
            private set => minInput = value;
        }

        public double MaxInput
        {
            get => maxInput;
            private set => maxInput = value;
        }

        public double MinOutput
        {
            get => minOutput;
            private set => minOutput = value;
        }

        public double MaxOutput
        {
            get => maxOutput;
            private set => maxOutput = value;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Builds a quadratic that starts at (startInput, startOutput) with the middle slope and
        /// curves to reach (endInput, endOutput).
        /// </summary>
        private static MappingRegion CreateUpperRegion(double startInput, double endInput, double startOutput, double endOutput, double slope)
        {
            var width = endInput - startInput;
            var quadratic = ((endOutput - startOutput) / width - slope) / width;
            var linear = slope - 2 * startInput * quadratic;
            var constant = startOutput - startInput * (linear + startInput * quadratic);
            return new MappingRegion
            {
                MinInput = startInput,
                MaxInput = endInput,
                MinOutput = startOutput,
                MaxOutput = endOutput,
                A0 = constant,
                A1 = linear,
                A2 = quadratic
            };
        }

        /// <summary>
        /// Builds a quadratic from (startInput, startOutput) to (endInput, endOutput) whose slope
        /// at endInput equals the middle slope. In the constructor example the start slope is
        /// 2·40/25 − 0.8 = 2.4 and the quadratic term is (0.8 − 1.6)/25 = −0.032. That gives a
        /// slope of 2.4 − 0.064·25 = 0.8 at x = 25.
        /// </summary>
        private static MappingRegion CreateLowerRegion(double startInput, double endInput, double startOutput, double endOutput, double slope)
        {
            var width = endInput - startInput;
            var outputRange = endOutput - startOutput;
            var startSlope = 2 * outputRange / width - slope;
            var quadratic = (slope - outputRange / width) / width;
            var linear = startSlope - 2 * startInput * quadratic;
            var constant = startOutput - startInput * (startSlope - startInput * quadratic);
            return new MappingRegion
            {
                MinInput = startInput,
                MaxInput = endInput,
                MinOutput = startOutput,
                MaxOutput = endOutput,
                A0 = constant,
                A1 = linear,
                A2 = quadratic
            };
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Takes the first region whose inclusive input bounds hold the value and evaluates its
        /// polynomial; in the example, input 25 gives −0.032·625 + 2.4·25 = 40. If no region
        /// matches, it asserts and returns MinOutput.
        /// </summary>
        public double MapInputToOutput(double input)
        {
            PriroraAssert.Assert(MinInput <= input);
            PriroraAssert.Assert(input <= MaxInput);
            var region = regions.FirstOrDefault(r => input >= r.MinInput && input <= r.MaxInput);
            double output;
            if (region == null)
            {
                PriroraAssert.Assert(false, "Error setting up mapping regions");
                output = MinOutput;
            }
            else
            {
                output = region.A2 * input * input + region.A1 * input + region.A0;
            }

            if (output > MaxOutput && output - MaxOutput < Tolerance)
            {
                output = MaxOutput;
            }

            if (output < MinOutput && MinOutput - output < Tolerance)
            {
                output = MinOutput;
            }

            return output;
        }

        /// <summary>
        /// Picks the first region whose inclusive output bounds hold the value, which can only
        /// match a region whose MinOutput is not above its MaxOutput. A linear region is divided
        /// out directly, and a quadratic takes the root with +√. In the example, output 20 gives
        /// (−2.4 + √3.2)/(−0.064) ≈ 9.55.
        /// </summary>
        public double MapOutputToInput(double output)
        {
            PriroraAssert.Assert(MinOutput <= output);
            PriroraAssert.Assert(output <= MaxOutput);
            var region = regions.FirstOrDefault(r => output >= r.MinOutput && output <= r.MaxOutput);
            double input;
            if (region == null)
            {
                PriroraAssert.Assert(false, "Error setting up mapping regions");
                input = MinInput;
            }
            else
            {
                input = region.A2.Equals(0) ? (output - region.A0) / region.A1
                    : (-region.A1 + System.Math.Sqrt(region.A1 * region.A1 - 4 * region.A2 * (region.A0 - output))) / (2 * region.A2);
            }

            if (input > MaxInput && input - MaxInput < Tolerance)
            {
                input = MaxInput;
            }

            if (input < MinInput && MinInput - input < Tolerance)
            {
                input = MinInput;
            }

            return input;
        }
        #endregion

        #region Nested type: MappingRegion

        /// <summary>
        /// One piece of the mapping: its input and output bounds and the coefficients of A2·x² +
        /// A1·x + A0, with A2 zero for the straight segment.
        /// </summary>
        private class MappingRegion
        {
            #region Properties

            private double minOutput;
            private double maxOutput;
            private double minInput;
            private double maxInput;
            private double a0;
            private double a1;
            private double a2;

            public MappingRegion() { }

            #endregion

            public double MinOutput { get => minOutput; set => minOutput = value; }
            public double MaxOutput { get => maxOutput; set => maxOutput = value; }
            public double MinInput { get => minInput; set => minInput = value; }
            public double MaxInput { get => maxInput; set => maxInput = value; }
            public double A0 { get => a0; set => a0 = value; }
            public double A1 { get => a1; set => a1 = value; }
            public double A2 { get => a2; set => a2 = value; }
        }

        #endregion
    }
}
