using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// Maps inputs to outputs through an optional curved lower region, a straight middle region and
    /// an optional curved upper region.
    /// </summary>
    internal class LinearAccelerator
    {
        /// <summary>
        /// The linearization point (0.0-1.0).
        /// </summary>
        private const double LinearisationPoint = 0.25;

        /// <summary>
        /// The input minimum.
        /// </summary>
        private double minInput;

        /// <summary>
        /// The input maximum.
        /// </summary>
        private double maxInput;

        /// <summary>
        /// The output minimum value.
        /// </summary>
        private double minOutput;

        /// <summary>
        /// The output maximum value.
        /// </summary>
        private double maxOutput;

        /// <summary>
        /// The mapping regions.
        /// </summary>
        private readonly List<MappingRegion> regions;

        /// <summary>
        /// Constructor.
        /// </summary>
        public LinearAccelerator(double minInput, double maxInput, double minOutput, double maxOutput, double lowerLimit = double.NaN, double upperLimit = double.NaN)
        {
            this.MinInput = minInput;
            this.MaxInput = maxInput;
            this.MinOutput = minOutput;
            this.MaxOutput = maxOutput;

            // Each curved region covers a quarter of this range, e.g. 0..100 gives 0..25 and
            // 75..100.
            double inputRange = this.MaxInput - this.MinInput;

            // calculate the limits of the linear region if we'll need it
            bool applyLowerLimit = !double.IsNaN(lowerLimit);       // apply a lower limit?
            bool applyUpperLimit = !double.IsNaN(upperLimit);    // apply an upper limit?

            double linearMinInput, linearMaxInput, linearMinOutput;
            // With a lower limit the straight line starts at the quarter point and at that limit;
            // otherwise at the minimums.
            if (applyLowerLimit)
            {
                linearMinInput = this.MinInput + inputRange * LinearisationPoint;
                linearMinOutput = lowerLimit;
            }
            else
            {
                linearMinInput = this.MinInput;
                linearMinOutput = this.MinOutput;
            }

            double linearMaxOutput;
            if (applyUpperLimit)
            {
                linearMaxInput = this.MaxInput - inputRange * LinearisationPoint;
                linearMaxOutput = upperLimit;
            }
            else
            {
                linearMaxInput = this.MaxInput;
                linearMaxOutput = this.MaxOutput;
            }

            // Slope of the straight middle region, which both curves must match where they join
            // it.
            double slope = (linearMaxOutput - linearMinOutput) / (linearMaxInput - linearMinInput);

            this.regions = new List<MappingRegion>();

            if (applyLowerLimit)
            {
                // Lower curve runs from the input minimum to the quarter point, ending at the
                // lower limit.
                this.regions.Add(CalculateLowerRegion(this.MinInput, this.MinInput + inputRange * LinearisationPoint, this.MinOutput, lowerLimit, slope));
            }

            this.regions.Add(new MappingRegion()
            {
                MinInput = linearMinInput,
                MaxInput = linearMaxInput,
                MinOutput = linearMinOutput,
                MaxOutput = linearMaxOutput,
                A0 = linearMinOutput - slope * linearMinInput,
                A1 = slope,
                A2 = 0.0,
            });

            if (applyUpperLimit)
            {
                // Upper curve runs from three quarters of the range to the maximum, starting at
                // the upper limit.
                this.regions.Add(CalculateUpperRegion(this.MaxInput - inputRange * LinearisationPoint, this.MaxInput, upperLimit, this.MaxOutput, slope));
            }
        }

        /// <summary>
        /// The input minimum value.
        /// </summary>
        public double MinInput
        {
            get => this.minInput;

            private set => this.minInput = value;
        }

        /// <summary>
        /// The input maximum value.
        /// </summary>
        public double MaxInput
        {
            get => this.maxInput;

            private set => this.maxInput = value;
        }

        /// <summary>
        /// The output minimum value.
        /// </summary>
        public double MinOutput
        {
            get => this.minOutput;

            private set => this.minOutput = value;
        }

        /// <summary>
        /// The output maximum value.
        /// </summary>
        public double MaxOutput
        {
            get => this.maxOutput;

            private set => this.maxOutput = value;
        }

        /// <summary>
        /// Calculate the curved mapping that continues the linear mapping up to the maximum.
        /// </summary>
        private static MappingRegion CalculateUpperRegion(double minInput, double maxInput, double minOutput, double maxOutput, double slope)
        {
            double width = maxInput - minInput;
            // Chosen so the curve's slope at minInput equals the line slope and it reaches
            // maxOutput at maxInput.
            double a2 = ((maxOutput - minOutput) / width - slope) / width;
            // Rewritten in global x so the region is evaluated as a0 + a1*x + a2*x^2 without
            // shifting.
            double a1 = slope - 2.0 * minInput * a2;
            double a0 = minOutput - minInput * (a1 + minInput * a2);
            return new MappingRegion()
            {
                MinInput = minInput,
                MaxInput = maxInput,
                MinOutput = minOutput,
                MaxOutput = maxOutput,
                A0 = a0,
                A1 = a1,
                A2 = a2,
            };
        }

        /// <summary>
        /// Calculate a mapping between inSmall..inLarge and outSmall..outLarge with continuous first derivatives that passes (linearisationPoint x linearisationPoint).
        /// </summary>
        private static MappingRegion CalculateLowerRegion(double minInput, double maxInput, double minOutput, double maxOutput, double slope)
        {
            double width = maxInput - minInput;
            double height = maxOutput - minOutput;
            // Local slope at the region start, chosen so the slope at maxInput equals the line
            // slope.
            double localA1 = 2.0 * height / width - slope;
            // E.g. width 1, height 2, slope 1 gives a2 = -1 and start slope 3.
            double a2 = (slope - height / width) / width;
            double a1 = localA1 - 2.0 * minInput * a2;
            double a0 = minOutput - minInput * (localA1 - minInput * a2);
            return new MappingRegion()
            {
                MinInput = minInput,
                MaxInput = maxInput,
                MinOutput = minOutput,
                MaxOutput = maxOutput,
                A0 = a0,
                A1 = a1,
                A2 = a2,
            };
        }

        /// <summary>
        /// Get the output value for the specified input value.
        /// </summary>
        public double GetOutputValue(double inputValue)
        {
            PriroraAssert.Assert(this.MinInput <= inputValue);
            PriroraAssert.Assert(inputValue <= this.MaxInput);

            // Adjacent regions share their boundary input, where the first listed wins; both give
            // the same value there.
            var region = this.regions.FirstOrDefault(r => inputValue >= r.MinInput && inputValue <= r.MaxInput);
            double result;
            if (region == null)
            {
                PriroraAssert.Assert(false, "LinearAccelerator.GetOutputValue: Error setting up mapping regions");
                result = this.MinOutput;
            }
            else
            {
                result = region.A2 * inputValue * inputValue + region.A1 * inputValue + region.A0;
            }

            // don't allow values beyond range
            if (result > this.MaxOutput && (result - this.MaxOutput) < 0.0001)
            {
                result = this.MaxOutput;
            }

            if (result < this.MinOutput && (this.MinOutput - result) < 0.0001)
            {
                result = this.MinOutput;
            }

            return result;
        }

        /// <summary>
        /// Get the input value for the specified output value.
        /// </summary>
        public double GetInputValue(double outputValue)
        {
            PriroraAssert.Assert(this.MinOutput <= outputValue);
            PriroraAssert.Assert(outputValue <= this.MaxOutput);

            // Looked up by output range, which assumes each region's output is monotonic.
            var region = this.regions.FirstOrDefault(r => outputValue >= r.MinOutput && outputValue <= r.MaxOutput);
            double result;
            if (region == null)
            {
                PriroraAssert.Assert(false, "LinearAccelerator.GetInputValue: Error setting up mapping regions");
                result = this.MinInput;
            }
            else
            {
                // plot the polynomial as a parabola and find the intersection of the line Y=currentValue with the parabola
                result = region.A2.Equals(0)
                    ? (outputValue - region.A0) / region.A1 // just a straight line
                    : (-region.A1 + Math.Sqrt((region.A1 * region.A1) - (4.0 * region.A2 * (region.A0 - outputValue)))) / (2.0 * region.A2);
            }

            // don't allow values beyond range (because of rounding errors)
            if (result > this.MaxInput && (result - this.MaxInput) < 0.0001)
            {
                result = this.MaxInput;
            }

            if (result < this.MinInput && (this.MinInput - result) < 0.0001)
            {
                result = this.MinInput;
            }

            return result;
        }

        /// <summary>
        /// Define a line y = Ax^2 + Bx + C.
        /// </summary>
        private class MappingRegion
        {
            /// <summary>
            /// The minimum output value.
            /// </summary>
            private double minOutput;

            /// <summary>
            /// The maximum output value.
            /// </summary>
            private double maxOutput;

            /// <summary>
            /// The minimum input value.
            /// </summary>
            private double minInput;

            /// <summary>
            /// The maximum input value.
            /// </summary>
            private double maxInput;

            /// <summary>
            /// Constant part (for x^0).
            /// </summary>
            private double a0;

            /// <summary>
            /// Factor part (for x^1)
            /// </summary>
            private double a1;

            /// <summary>
            /// X^2 factor part.
            /// </summary>
            private double a2;

            /// <summary>
            /// Constructor
            /// </summary>
            public MappingRegion()
            {
            }

            /// <summary>
            /// The minimum output value.
            /// </summary>
            public double MinOutput
            {
                get => this.minOutput;

                set => this.minOutput = value;
            }

            /// <summary>
            /// The maximum output value.
            /// </summary>
            public double MaxOutput
            {
                get => this.maxOutput;

                set => this.maxOutput = value;
            }

            /// <summary>
            /// The minimum input value.
            /// </summary>
            public double MinInput
            {
                get => this.minInput;

                set => this.minInput = value;
            }

            /// <summary>
            /// The maximum input value.
            /// </summary>
            public double MaxInput
            {
                get => this.maxInput;

                set => this.maxInput = value;
            }

            /// <summary>
            /// Constant part (for x^0).
            /// </summary>
            public double A0
            {
                get => this.a0;
                set => this.a0 = value;
            }

            /// <summary>
            /// Factor part (for x^1)
            /// </summary>
            public double A1
            {
                get => this.a1;
                set => this.a1 = value;
            }

            /// <summary>
            /// X^2 factor part.
            /// </summary>
            public double A2
            {
                get => this.a2;
                set => this.a2 = value;
            }
        }
    }
}
