namespace PRIRORA.DisplayUtils {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This class computes a piece wise function.
    /// The middle portion is linear. When an override output is given for an end, that end is a quadratic
    /// whose slope matches the middle portion where the two meet.
    /// </summary>
    internal class PiecewiseFunction {
        private const double MiddlePortion = 0.25;
        private readonly List<Section> sections;

        /// <summary>
        /// Initializes a new instance of PiecewiseFunction. If an override output is NaN, the linear middle portion extends to that end of the range.
        /// </summary>
        /// <param name="minInput">The minimum input value. For example, 20 when going from 20 to 24,000Hz</param>
        /// <param name="maxInput">The maximum input value. For example, 24,000 when going from 20 to 24,000Hz</param>
        /// <param name="quadraticMinOutput">The output at the minimum input.</param>
        /// <param name="quadraticMaxOutput">The output at the maximum input.</param>
        /// <param name="overrideMiddlePortionMinOutput">The level to use at the start of the middle portion. For example, 200Hz.</param>
        /// <param name="overrideMiddlePortionMaxOutput">The level to use at the end of the middle portion. For example, 10000Hz.</param>
        public PiecewiseFunction(double minInput, double maxInput, double quadraticMinOutput, double quadraticMaxOutput, double overrideMiddlePortionMinOutput = double.NaN, double overrideMiddlePortionMaxOutput = double.NaN) {
            MinInput = minInput;
            MaxInput = maxInput;
            MinOutput = quadraticMinOutput;
            MaxOutput = quadraticMaxOutput;

            // Work out the middle portion.
            var InputRange = MaxInput - MinInput;
            var hasLowerQuadratic = !double.IsNaN(overrideMiddlePortionMinOutput);
            var hasUpperQuadratic = !double.IsNaN(overrideMiddlePortionMaxOutput);

            double middleMinInput,
                middleMaxInput;
            double middleMinOutput;
            if (hasLowerQuadratic) {
                // The middle starts a quarter of the way into the range only when a lower override
                // exists. Otherwise the line begins at MinInput with MinOutput.
                middleMinInput = MinInput + InputRange * MiddlePortion;
                middleMinOutput = overrideMiddlePortionMinOutput;
            } else {
                middleMinInput = MinInput;
                middleMinOutput = MinOutput;
            }

            double middleMaxOutput;
            if (hasUpperQuadratic) {
                middleMaxInput = MaxInput - InputRange * MiddlePortion;
                middleMaxOutput = overrideMiddlePortionMaxOutput;
            } else {
                middleMaxInput = MaxInput;
                middleMaxOutput = MaxOutput;
            }

            // This slope is passed to the quadratics so each end meets the line without a kink.
            // Equal middle inputs would divide by zero.
            var middleSlope = (middleMaxOutput - middleMinOutput) / (middleMaxInput -
                                                                 middleMinInput);

            // Build the individual pieces.
            sections = new List<Section>();
            if (hasLowerQuadratic) {
                sections.Add(
                    QuadraticWithEndSlope(
                        minInput,
                        minInput + InputRange * MiddlePortion,
                        quadraticMinOutput,
                        overrideMiddlePortionMinOutput,
                        middleSlope));
            }

            sections.Add(
                new Section {
                    MinInput = middleMinInput,
                    MaxInput = middleMaxInput,
                    MinOutput = middleMinOutput,
                    MaxOutput = middleMaxOutput,
                    A0 = middleMinOutput - middleSlope * middleMinInput,
                    A1 = middleSlope,
                    A2 = 0,
                });

            if (hasUpperQuadratic) {
                sections.Add(
                    QuadraticWithStartSlope(
                        maxInput - InputRange * MiddlePortion,
                        maxInput,
                        overrideMiddlePortionMaxOutput,
                        MaxOutput,
                        middleSlope));
            }
        }

        public double MinInput {
            get;
            private set;
        }

        public double MaxInput {
            get;
            private set;
        }

        public double MinOutput {
            get;
            private set;
        }

        public double MaxOutput {
            get;
            private set;
        }

        /// <summary>
        /// Quadratic through both end points with the given slope at xMin.
        /// </summary>
        /// <param name="xMin">The start of the input range.</param>
        /// <param name="xMax">The end of the input range.</param>
        /// <param name="yMin">The output at xMin.</param>
        /// <param name="yMax">The output at xMax.</param>
        /// <param name="slopeAtXMin">The slope of y at x = xMin.</param>
        /// <returns>a2 a1 a0 for function</returns>
        private static Section QuadraticWithStartSlope(double xMin, double xMax, double yMin, double yMax, double slopeAtXMin) {
            var xRange = xMax - xMin;
            var yRange = yMax - yMin;
            // For a parabola y = a2x^2 + a1x + a0, a2 is the mean slope minus the start slope,
            // divided by the width. A start slope equal to the mean slope gives a2 = 0, a straight
            // line.
            var a2 = ((yRange / xRange) - slopeAtXMin) /
                            xRange;
            var a1 = slopeAtXMin - (2 * xMin * a2);
            var a0 = yMin - (xMin * (a1 + (xMin * a2)));

            return new Section {
                MinInput = xMin,
                MaxInput = xMax,
                MinOutput = yMin,
                MaxOutput = yMax,
                A0 = a0,
                A1 = a1,
                A2 = a2,
            };
        }

        /// <summary>
        /// Quadratic through both end points with the given slope at xMax.
        /// </summary>
        /// <param name="xMin">The start of the input range.</param>
        /// <param name="xMax">The end of the input range.</param>
        /// <param name="yMin">The output at xMin.</param>
        /// <param name="yMax">The output at xMax.</param>
        /// <param name="slopeAtXMax">The slope of y at x = xMax.</param>
        /// <returns>a2 a1 a0 for function</returns>
        private static Section QuadraticWithEndSlope(double xMin, double xMax, double yMin, double yMax, double slopeAtXMax) {
            var xRange = xMax - xMin;
            var yRange = yMax - yMin;
            // The average slope of a quadratic equals the mean of its end slopes, so the start
            // slope is 2*mean - end slope. With mean 2 and end slope 3, the start slope is 1.
            var slopeAtXMin = (2 * yRange / xRange) - slopeAtXMax;
            var a2 = (slopeAtXMax - (yRange / xRange)) /
                            xRange;
            var a1 = slopeAtXMin - (2 * xMin * a2);
            var a0 = yMin - (xMin * (slopeAtXMin - (xMin * a2)));
            return new Section {
                MinInput = xMin,
                MaxInput = xMax,
                MinOutput = yMin,
                MaxOutput = yMax,
                A0 = a0,
                A1 = a1,
                A2 = a2,
            };
        }

        /// <summary>
        /// The first section containing the input wins, so a shared boundary point goes to the
        /// lower section. Input outside every section returns MinOutput, not an extrapolated value.
        /// </summary>
        public double GetOutput(double input) {
            var section = sections.FirstOrDefault(s => input >= s.MinInput && input <= s.MaxInput);
            var output = section != null ? section.A2 * input * input + section.A1 * input + section.A0 : MinOutput;

            // Snaps rounding error below 0.0001 back to the range ends. Larger overshoots are
            // returned as computed.
            if (output > MaxOutput && (output - MaxOutput) < 0.0001) {
                output = MaxOutput;
            }
            if (output < MinOutput && (MinOutput - output) < 0.0001) {
                output = MinOutput;
            }

            return output;
        }

        /// <summary>
        /// Inverts one section. For quadratics it takes the + root of the quadratic formula, which
        /// assumes that root lies inside the section. A negative discriminant gives NaN.
        /// </summary>
        public double GetInput(double output) {
            var section = sections.FirstOrDefault(s => output >= s.MinOutput && output <= s.MaxOutput);
            var input = section != null
                ? section.A2.Equals(0.0)
                    ? (output - section.A0) / section.A1
                    :
                    (-section.A1 + Math.Sqrt(
                        (section.A1 * section.A1) - (4 * section.A2 * (section.A0 - output)))) /
                    (2 * section.A2)
                : MinInput;

            if (input > MaxInput && (input - MaxInput) < 0.0001) {
                input = MaxInput;
            }
            if (input < MinInput && (MinInput - input) < 0.0001) {
                input = MinInput;
            }

            return input;
        }

        /// <summary>
        /// Holds one piece of the curve: its input and output range and the coefficients of A2*x^2
        /// + A1*x + A0.
        /// </summary>
        private class Section {
            private double MinOutputBacking;
            private double MaxOutputBacking;
            private double MinInputBacking;
            private double MaxInputBacking;
            private double A0Backing;
            private double A1Backing;
            private double A2Backing;

            public Section() {
            }

            public double MinOutput
            {
                get {
                    return MinOutputBacking;
                }
                set {
                    MinOutputBacking = value;
                }
            }

            public double MaxOutput
            {
                get {
                    return MaxOutputBacking;
                }
                set {
                    MaxOutputBacking = value;
                }
            }

            public double MinInput
            {
                get {
                    return MinInputBacking;
                }
                set {
                    MinInputBacking = value;
                }
            }

            public double MaxInput
            {
                get {
                    return MaxInputBacking;
                }
                set {
                    MaxInputBacking = value;
                }
            }

            public double A0
            {
                get {
                    return A0Backing;
                }
                set {
                    A0Backing = value;
                }
            }

            public double A1
            {
                get {
                    return A1Backing;
                }
                set {
                    A1Backing = value;
                }
            }

            public double A2
            {
                get {
                    return A2Backing;
                }
                set {
                    A2Backing = value;
                }
            }
        }
    }
}
