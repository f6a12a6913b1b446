/*
 * Maps fader positions (input) to display values (output) and back, using a piecewise function
 * built once in the constructor and never changed afterwards. Without knees the whole input range
 * is one straight line. Each knee argument that is not NaN replaces the outer quarter of the input
 * range at that end with a quadratic. That quadratic meets the knee output and has the line's
 * slope there, so the curve joins the line without a corner. MapInputToOutput evaluates the region
 * containing the input, MapOutputToInput inverts the region containing the output, and both snap
 * results that overshoot a bound by less than 0.0001 back onto it.
 */
namespace PRIRORA.DisplayUtils
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.UtilsLib;

    #endregion

    /// <summary>
    /// A unit that keeps track of display values for a fader.
    /// </summary>
    internal class FaderValueMapper
    {
        #region Constants

        /// <summary>
        /// Share of the input range given to each curved end region; with both knees set, the
        /// linear region covers the middle half of the input range.
        /// </summary>
        private const double CurveRegionFraction = 0.25;

        #endregion

        #region Fields

        /// <summary>
        /// The minimum input value. 
        /// </summary>
        private double minInput;

        /// <summary>
        /// The maximum input value. 
        /// </summary>
        private double maxInput;

        /// <summary>
        /// The minimum output value. 
        /// </summary>
        private double minOutput;

        /// <summary>
        /// The maximum output value. 
        /// </summary>
        private double maxOutput;

        /// <summary>
        /// A list of functions to translate and output values, depending on the region in which the input lies.
        /// </summary>
        private readonly List<MappingRegion> regions;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FaderValueMapper"/> class. 
        /// Constructs a new display value class with the specified bounds. 
        /// Bounds are inclusive. 
        /// </summary>
        /// <param name="minInput">
        /// The minimum input value. 
        /// </param>
        /// <param name="maxInput">
        /// The maximum input value. 
        /// </param>
        /// <param name="minOutput">
        /// The minimum output value. 
        /// </param>
        /// <param name="maxOutput">
        /// The maximum output value. 
        /// </param>
        /// <param name="lowerKneeOutput">
        /// Output value where the lower curved region joins the linear region.
        /// </param>
        /// <param name="upperKneeOutput">
        /// Output value where the linear region joins the upper curved region.
        /// </param>
        public FaderValueMapper(double minInput, double maxInput, double minOutput, double maxOutput, double lowerKneeOutput = double.NaN, double upperKneeOutput = double.NaN)
        {
            this.MinInput = minInput;
            this.MaxInput = maxInput;
            this.MinOutput = minOutput;
            this.MaxOutput = maxOutput;

            // Example used below: input 0 to 100, output 0 to 100, lowerKneeOutput 40 and no upper
            // knee, which gives inputRange 100 and a lower curve over inputs 0 to 25.
            var inputRange = this.MaxInput - this.MinInput;
            // NaN, the default, is the only value that leaves a curve out; any other knee value,
            // even one outside the output range, adds a curved region.
            var hasLowerCurve = !double.IsNaN(lowerKneeOutput);
            var hasUpperCurve = !double.IsNaN(upperKneeOutput);

            double linearStartInput;
            double linearStartOutput;
            if (hasLowerCurve)
            {
                linearStartInput = this.MinInput + (inputRange * CurveRegionFraction);
                linearStartOutput = lowerKneeOutput;
            }
            else
            {
                linearStartInput = this.MinInput;
                linearStartOutput = this.MinOutput;
            }

            double linearEndInput;
            double linearEndOutput;
            if (hasUpperCurve)
            {
                linearEndInput = this.MaxInput - (inputRange * CurveRegionFraction);
                linearEndOutput = upperKneeOutput;
            }
            else
            {
                linearEndInput = this.MaxInput;
                linearEndOutput = this.MaxOutput;
            }

            // Slope of the straight segment between its two end points, passed to both curve
            // builders so the joins are smooth; in the example (100 - 40) / (100 - 25) = 0.8. A
            // linear region of zero input width gives an infinite or NaN slope.
            double slope = (linearEndOutput - linearStartOutput) / (linearEndInput - linearStartInput);

            this.regions = new List<MappingRegion>();

            // Regions are added in input order (lower curve, line, upper curve); both lookups take
            // the first match, so at a shared boundary the earlier region is used, and both
            // regions give the same value there.
            if (hasLowerCurve)
            {
                this.regions.Add(
                    CreateLowerCurve(this.MinInput, this.MinInput + (inputRange * CurveRegionFraction), this.MinOutput, lowerKneeOutput, slope));
            }

            // The line is stored as output = A0 + A1 * input with A2 = 0; in the example A0 = 40 -
            // 0.8 * 25 = 20, so input 100 gives 100.
            this.regions.Add(
                new MappingRegion { MinInput = linearStartInput, MaxInput = linearEndInput, MinOutput = linearStartOutput, MaxOutput = linearEndOutput, A0 = linearStartOutput - slope * linearStartInput, A1 = slope, A2 = 0 });

            if (hasUpperCurve)
            {
                this.regions.Add(CreateUpperCurve(this.MaxInput - (inputRange * CurveRegionFraction), this.MaxInput, upperKneeOutput, this.MaxOutput, slope));
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the minimum input value.
        /// </summary>
        public double MinInput
        {
            get
            {
                return this.minInput;
            }

            private set
            {
                this.minInput = value;
            }
        }

        /// <summary>
        /// Gets the maximum input value.
        /// </summary>
        public double MaxInput
        {
            get
            {
                return this.maxInput;
            }

            private set
            {
                this.maxInput = value;
            }
        }

        /// <summary>
        /// Gets the minimum output value. 
        /// </summary>
        public double MinOutput
        {
            get
            {
                return this.minOutput;
            }

            private set
            {
                this.minOutput = value;
            }
        }

        /// <summary>
        /// Gets the maximum output value.
        /// </summary>
        public double MaxOutput
        {
            get
            {
                return this.maxOutput;
            }

            private set
            {
                this.maxOutput = value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the quadratic that starts at (startInput, startOutput) with the given slope and
        /// ends at (endInput, endOutput). Writing it as startOutput + slope * u + a2 * u² with u =
        /// input - startInput, the end condition fixes a2, and expanding in powers of input gives
        /// a1 and a0. Its slope at the start therefore equals the slope of the linear region it
        /// follows.
        /// </summary>
        private static MappingRegion CreateUpperCurve(double startInput, double endInput, double startOutput, double endOutput, double slope)
        {
            var E = endInput - startInput;
            var a2 = ((endOutput - startOutput) / E - slope) / E;
            var a1 = slope - 2 * startInput * a2;
            var a0 = startOutput - startInput * (a1 + startInput * a2);

            return new MappingRegion
            {
                MinInput = startInput,
                MaxInput = endInput,
                MinOutput = startOutput,
                MaxOutput = endOutput,
                A0 = a0,
                A1 = a1,
                A2 = a2
            };
        }
        
        /// <summary>
        /// Builds the quadratic from (startInput, startOutput) to (endInput, endOutput) whose slope
        /// at endInput equals the given slope; the start slope meeting both ends is 2 * dY / E -
        /// slope. In the example E = 25 and dY = 40, so startSlope = 2.4, a2 = (0.8 - 1.6) / 25 =
        /// -0.032, a1 = 2.4 and a0 = 0. At input 25 this gives 60 - 20 = 40, with slope 2.4 - 1.6 =
        /// 0.8.
        /// </summary>
        private static MappingRegion CreateLowerCurve(double startInput, double endInput, double startOutput, double endOutput, double slope)
        {
            var E = endInput - startInput;
            var dY = endOutput - startOutput;
            var startSlope = (2.0 * dY / E) - slope;
            var a2 = (slope - dY / E) / E;
            var a1 = startSlope - 2.0 * startInput * a2;
            var a0 = startOutput - startInput * (startSlope - startInput * a2);

            return new MappingRegion
            {
                MinInput = startInput,
                MaxInput = endInput,
                MinOutput = startOutput,
                MaxOutput = endOutput,
                A0 = a0,
                A1 = a1,
                A2 = a2
            };
        }

        /// <summary>
        /// Evaluates A2 * input² + A1 * input + A0 for the first region whose inclusive input
        /// bounds contain the input; input 10 in the example falls in the lower curve and gives 24
        /// - 3.2 = 20.8.
        /// </summary>
        public double MapInputToOutput(double input)
        {
            PriroraAssert.Assert(MinInput <= input);
            PriroraAssert.Assert(input <= MaxInput);
            // When no region contains the input, converter is null and the branch below sets
            // MinOutput as the result.
            var converter = this.regions.FirstOrDefault(r => input >= r.MinInput && input <= r.MaxInput);

            double A;
            if (converter == null)
            {
                PriroraAssert.Assert(false, "Error setting up mapping regions");
                A = MinOutput;
            }
            else
            {
                A = (converter.A2 * input * input) + (converter.A1 * input) + converter.A0;
            }

            // These two clauses deal with 'minor' clipping issues due to floating point errors in the calcs.
            if (A > this.MaxOutput && A - MaxOutput < 0.0001)
            {
                A = MaxOutput;
            }

            if (A < this.MinOutput && this.MinOutput - A < 0.0001)
            {
                A = this.MinOutput;
            }

            return A;
        }
        
        /// <summary>
        /// Mirrors MapInputToOutput: it finds the first region whose inclusive output bounds
        /// contain the output and solves that region's polynomial for the input.
        /// </summary>
        public double MapOutputToInput(double output)
        {
            PriroraAssert.Assert(this.MinOutput <= output);
            PriroraAssert.Assert(output <= this.MaxOutput);
            var converter = regions.FirstOrDefault(r => output >= r.MinOutput && output <= r.MaxOutput);

            double input;
            if (converter == null)
            {
                PriroraAssert.Assert(false, "Error setting up mapping regions");
                input = MinInput;
            }
            else
            {
                // A2 is compared exactly with 0.0, which holds for the linear region built with A2
                // = 0; there input = (output - A0) / A1, e.g. (60 - 20) / 0.8 = 50 in the example.
                if (converter.A2.Equals(0.0))
                {
                    input = (output - converter.A0) / converter.A1;
                }
                else
                {
                    var A = converter.A2;
                    var B = converter.A1;
                    var C = converter.A0;
                    var D = output;

                    // Solves A2 * x² + A1 * x + (A0 - output) = 0 and keeps the root taken with
                    // +√; for output 40 on the example's lower curve the discriminant is 5.76 -
                    // 5.12 = 0.64 and x = (-2.4 + 0.8) / -0.064 = 25.
                    input = (-B + Math.Sqrt((B * B) - (4 * A * (C - D))))
                                  / (2 * A);
                }
            }

            // These two clauses deal with 'minor' clipping issues due to floating point errors in the calcs.
            if (input > this.MaxInput && input - this.MaxInput < 0.0001)
            {
                input = this.MaxInput;
            }

            if (input < this.MinInput && this.MinInput - input < 0.0001)
            {
                input = this.MinInput;
            }

            return input;
        }

        #endregion

        #region MappingRegion

        /// <summary>
        /// A unit that converts from one range to another with a specific function.
        /// </summary>
        private class MappingRegion
        {
            #region Fields

            /// <summary>
            /// Region bounds on both axes, used inclusively by the lookups, and the coefficients of
            /// output = A2 * input² + A1 * input + A0.
            /// </summary>
            private double minOutput;
            private double maxOutput;
            private double minInput;
            private double maxInput;
            private double a0;
            private double a1;
            private double a2;

            #endregion

            #region Public Properties

            public double MinOutput
            {
                get
                {
                    return this.minOutput;
                }

                set
                {
                    this.minOutput = value;
                }
            }

            public double MaxOutput
            {
                get
                {
                    return this.maxOutput;
                }

                set
                {
                    this.maxOutput = value;
                }
            }

            public double MinInput
            {
                get
                {
                    return this.minInput;
                }

                set
                {
                    this.minInput = value;
                }
            }

            public double MaxInput
            {
                get
                {
                    return this.maxInput;
                }

                set
                {
                    this.maxInput = value;
                }
            }

            public double A0
            {
                get
                {
                    return this.a0;
                }

                set
                {
                    this.a0 = value;
                }
            }

            public double A1
            {
                get
                {
                    return this.a1;
                }

                set
                {
                    this.a1 = value;
                }
            }

            public double A2
            {
                get
                {
                    return this.a2;
                }

                set
                {
                    this.a2 = value;
                }
            }

            #endregion
        }

        #endregion
    }
}
