using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// LinearAccelerator class used to map one number to another using a piece wise linear function with optional parabolic sections, each defined by a second order polynomial
    /// </summary>
    /// <remarks>An instance stores only the function parameters; the mapping is evaluated on demand for each input value.</remarks>
    internal class LinearAccelerator
    {
        /// <summary>
        /// Fraction of the input range covered by each parabolic transition region
        /// </summary>
        private const double TransitionRegion = 0.25;

        /// <summary>
        /// The sections making up the mapping function.
        /// </summary>
        private readonly List<Region> regions;

        /// <summary>
        /// Initializes a new instance of the <see cref="LinearAccelerator"/> class.
        /// </summary>
        /// <param name="minInput">"Lower" input value to map</param>
        /// <param name="maxInput">"Higher" input value to map</param>
        /// <param name="minOutput">Output value at <paramref name="minInput"/></param>
        /// <param name="maxOutput">Output value at <paramref name="maxInput"/></param>
        /// <param name="startOutput">Output value where the linear section begins after a starting curve; double.NaN for no starting curve</param>
        /// <param name="endOutput">Output value where the linear section ends before a finishing curve; double.NaN for no finishing curve</param>
        public LinearAccelerator(double minInput, double maxInput, double minOutput, double maxOutput, double startOutput = double.NaN, double endOutput = double.NaN)
        {
            MinInput = minInput;
            MaxInput = maxInput;
            MinOutput = minOutput;
            MaxOutput = maxOutput;

            // Example: inputs 0..100 with both curves give a linear section over 25..75, each
            // curve covering 25 units.
            var inputSpan = MaxInput - MinInput;
            var hasStartCurve = !double.IsNaN(startOutput);
            var hasEndCurve = !double.IsNaN(endOutput);
            double linearMinInput;
            double linearMaxInput;
            double linearMinOutput;
            if (hasStartCurve)
            {
                linearMinInput = MinInput + inputSpan * TransitionRegion;
                linearMinOutput = startOutput;
            }
            else
            {
                linearMinInput = MinInput;
                linearMinOutput = MinOutput;
            }

            double linearMaxOutput;
            if (hasEndCurve)
            {
                linearMaxInput = MaxInput - inputSpan * TransitionRegion;
                linearMaxOutput = endOutput;
            }
            else
            {
                linearMaxInput = MaxInput;
                linearMaxOutput = MaxOutput;
            }

            // Divides by zero when the input range is zero, or when both curves are set and the
            // span leaves no linear range.
            var slope = (linearMaxOutput - linearMinOutput) / (linearMaxInput - linearMinInput);
            regions = new List<Region>();

            // Starting curve: quadratic y = A2x^2 + A1x + A0 between MinInput and the start of the linear section
            if (hasStartCurve)
            {
                // The curve is built from the same endpoints as linearMinInput and startOutput, so
                // it meets the line exactly at its start.
                regions.Add(GetStartCurve(MinInput, MinInput + inputSpan * TransitionRegion, MinOutput, startOutput, slope));
            }

            // Outline the linear portion in the middle of the transformation
            regions.Add(new Region
            {
                MinInput = linearMinInput,
                MaxInput = linearMaxInput,
                MinOutput = linearMinOutput,
                MaxOutput = linearMaxOutput,
                A0 = linearMinOutput - slope * linearMinInput,
                A1 = slope,
                A2 = 0
            });

            // Finishing curve: quadratic between the end of the linear section and MaxInput
            if (hasEndCurve)
            {
                // The curve is built from the same endpoints as linearMaxInput and endOutput, so
                // it meets the line exactly at its end.
                regions.Add(GetEndCurve(MaxInput - inputSpan * TransitionRegion, MaxInput, endOutput, MaxOutput, slope));
            }
        }

        /// <summary>
        /// The lower input value of the <see cref="LinearAccelerator"/>.
        /// </summary>
        /// <value>The minimum input.</value>
        public double MinInput { get; private set; }

        /// <summary>
        /// The upper input value of the <see cref="LinearAccelerator"/>.
        /// </summary>
        /// <value>The maximum input.</value>
        public double MaxInput { get; private set; }

        /// <summary>
        /// The output value at the lower input value.
        /// </summary>
        /// <value>The minimum output.</value>
        public double MinOutput { get; private set; }

        /// <summary>
        /// The output value at the upper input value.
        /// </summary>
        /// <value>The maximum output.</value>
        public double MaxOutput { get; private set; }

        /// <summary>
        /// Builds the finishing curve: a quadratic through both end points whose slope at the left end matches the linear section.
        /// </summary>
        /// <param name="leftInput">left input value</param>
        /// <param name="rightInput">right input value</param>
        /// <param name="leftOutput">left output value</param>
        /// <param name="rightOutput">right output value</param>
        /// <param name="slope">slope of the linear section</param>
        /// <returns>The overlap curve.</returns>
        private static Region GetEndCurve(double leftInput, double rightInput, double leftOutput, double rightOutput, double slope)
        {
            var inputSpan = rightInput - leftInput;
            // Chosen so that y(left)=leftOutput, y(right)=rightOutput and y'(left)=slope, which
            // keeps the join with the line smooth.
            var a2 = ((rightOutput - leftOutput) / inputSpan - slope) / inputSpan;
            var a1 = slope - 2 * leftInput * a2;
            var a0 = leftOutput - leftInput * (a1 + leftInput * a2);
            return new Region
            {
                MinInput = leftInput,
                MaxInput = rightInput,
                MinOutput = leftOutput,
                MaxOutput = rightOutput,
                A0 = a0,
                A1 = a1,
                A2 = a2
            };
        }

        /// <summary>
        /// Builds the starting curve: a quadratic through both end points whose slope at the right end matches the linear section.
        /// </summary>
        /// <param name="leftInput">left input value</param>
        /// <param name="rightInput">right input value</param>
        /// <param name="leftOutput">left output value</param>
        /// <param name="rightOutput">right output value</param>
        /// <param name="slope">slope of the linear section</param>
        /// <returns>The overlap curve.</returns>
        private static Region GetStartCurve(double leftInput, double rightInput, double leftOutput, double rightOutput, double slope)
        {
            var inputSpan = rightInput - leftInput;
            var outputSpan = rightOutput - leftOutput;

            // The slope at the left end, set so that the average of the slopes at the two ends
            // equals the chord slope outputSpan/inputSpan.
            var startSlope = 2 * outputSpan / inputSpan - slope;
            // Chosen so that y'(right)=slope, matching the linear section at the join.
            var a2 = (slope - outputSpan / inputSpan) / inputSpan;

            // Solve for the remaining coefficients A1 & A0
            var a1 = startSlope - 2 * leftInput * a2;
            var a0 = leftOutput - leftInput * (startSlope - leftInput * a2);
            return new Region
            {
                MinInput = leftInput,
                MaxInput = rightInput,
                MinOutput = leftOutput,
                MaxOutput = rightOutput,
                A0 = a0,
                A1 = a1,
                A2 = a2
            };
        }

        /// <summary>
        /// Function to take input value x and map to output value based on the piecewise function outlined in <see cref="LinearAccelerator"/>
        /// </summary>
        /// <param name="input">Input value to be mapped</param>
        /// <returns>Mapping output to input according to py=f(px)</returns>
        public double GetOutputValue(double input)
        {
            PriroraAssert.Assert(MinInput <= input);
            PriroraAssert.Assert(input <= MaxInput);

            // Adjacent regions share a boundary input; the earlier region in the list wins, and
            // both give the same value there.
            var region = regions.FirstOrDefault(r => input >= r.MinInput && input <= r.MaxInput);
            double output;
            if (region == null)
            {
                PriroraAssert.Assert(false, "LinearAccelerator.GetOutputValue: Error setting up mapping regions");
                output = MinOutput;
            }
            else
            {
                output = region.A2 * input * input + region.A1 * input + region.A0;
            }

            // Values up to 0.0001 past the limits are clamped to absorb floating-point rounding;
            // larger overshoots are returned unchanged.
            if (output > MaxOutput)
            {
                if (output - MaxOutput < 0.0001)
                {
                    output = MaxOutput;
                }
            }

            if (output < MinOutput)
            {
                if (MinOutput - output < 0.0001)
                {
                    output = MinOutput;
                }
            }

            return output;
        }

        /// <summary>
        /// Does reverse of <see cref="LinearAccelerator.GetOutputValue"/> - eg. given a y value, find what value was put in to elicit it
        /// </summary>
        /// <param name="output">The output value from which the corresponding input is sought</param>
        /// <returns>The input value that maps to <paramref name="output"/>.</returns>
        public double GetInputValue(double output)
        {
            PriroraAssert.Assert(MinOutput <= output);
            PriroraAssert.Assert(output <= MaxOutput);

            // Searching by output relies on the mapping being monotonic, otherwise output ranges
            // overlap and the first match may be wrong.
            var region = regions.FirstOrDefault(r => output >= r.MinOutput && output <= r.MaxOutput);
            double input;
            if (region == null)
            {
                PriroraAssert.Assert(false, "LinearAccelerator.GetInputValue: Error setting up mapping regions");
                input = MinInput;
            }
            else
            {
                // The linear case inverts directly; a curve uses the '+' root of the quadratic
                // formula, and a negative discriminant gives NaN.
                input = region.A2.Equals(0) ? (output - region.A0) / region.A1 : (-region.A1 + Math.Sqrt(region.A1 * region.A1 - 4 * region.A2 * (region.A0 - output))) / (2 * region.A2);
            }

            if (input > MaxInput)
            {
                if (input - MaxInput < 0.0001)
                {
                    input = MaxInput;
                }
            }

            if (input < MinInput)
            {
                if (MinInput - input < 0.0001)
                {
                    input = MinInput;
                }
            }

            return input;
        }

        /// <summary>
        /// Helper class used to store constants for linear & parabolic sections
        /// </summary>
        private class Region
        {
            /// <summary>
            /// Gets or sets the minimum output.
            /// </summary>
            /// <value>The minimum output.</value>
            public double MinOutput { get; set; }

            /// <summary>
            /// Gets or sets the maximum output.
            /// </summary>
            /// <value>The maximum output.</value>
            public double MaxOutput { get; set; }

            /// <summary>
            /// Gets or sets the minimum input.
            /// </summary>
            /// <value>The minimum input.</value>
            public double MinInput { get; set; }

            /// <summary>
            /// Gets or sets the maximum input.
            /// </summary>
            /// <value>The maximum input.</value>
            public double MaxInput { get; set; }

            /// <summary>
            /// Gets or sets the A0.
            /// </summary>
            /// <value>A0.</value>
            public double A0 { get; set; }

            /// <summary>
            /// Gets or sets the A1.
            /// </summary>
            /// <value>A1.</value>
            public double A1 { get; set; }

            /// <summary>
            /// Gets or sets the A2.
            /// </summary>
            /// <value>A2.</value>
            public double A2 { get; set; }
        }
    }
}
