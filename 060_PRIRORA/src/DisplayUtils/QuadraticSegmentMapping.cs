/*
 * Maps a value from an input range to an output range and back through up to three joined pieces.
 * The pieces are an optional quadratic over the lowest quarter of the input, a straight line in
 * the middle, and an optional quadratic over the highest quarter. Each quadratic is built so that
 * its slope equals the line's slope where they meet, so the curve has no kink. The constructor
 * builds the segment list once. MapToOutput evaluates the matching segment's polynomial, and
 * MapToInput solves it backwards.
 */
namespace PRIRORA.DisplayUtils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Maps to/from action values and dB levels using a series of quadratic formulae.
    /// </summary>
    internal class QuadraticSegmentMapping
    {
        /// <summary>
        /// Share of the input range given to each optional curved end segment.
        /// </summary>
        private const double InterpolationFraction = 0.25;

        private double minInput;

        private double maxInput;

        private double minOutput;

        private double maxOutput;

        private readonly List<Segment> segments;

        /// <summary>
        /// A NaN limit leaves out that end's curve, so the line runs to that end of the range. A
        /// number sets the output the line reaches where the curve begins. Example: inputs 0..100,
        /// outputs -100..10 and limits -40 and 0 give a lower curve over 0..25 (-100 to -40), a
        /// line over 25..75 and an upper curve over 75..100 (0 to 10).
        /// </summary>
        public QuadraticSegmentMapping(double minInput, double maxInput, double minOutput, double maxOutput, double interpolateLowerLimit = double.NaN, double interpolateUpperLimit = double.NaN)
        {
            MinInput = minInput;
            MaxInput = maxInput;
            MinOutput = minOutput;
            MaxOutput = maxOutput;
            double relativeInputRange = MaxInput - MinInput;

            bool specifiedLower = !double.IsNaN(interpolateLowerLimit);
            bool specifiedUpper = !double.IsNaN(interpolateUpperLimit);

            double lowerVal, upperVal, resultingMinOutput;
            if (specifiedLower)
            {
                lowerVal = MinInput + relativeInputRange * InterpolationFraction;
                resultingMinOutput = interpolateLowerLimit;
            }
            else
            {
                lowerVal = MinInput;
                resultingMinOutput = MinOutput;
            }

            double resultingMaxOutput;
            if (specifiedUpper)
            {
                upperVal = MaxInput - relativeInputRange * InterpolationFraction;
                resultingMaxOutput = interpolateUpperLimit;
            }
            else
            {
                upperVal = MaxInput;
                resultingMaxOutput = MaxOutput;
            }

            // mid segment is linear!
            double linearSlope = (resultingMaxOutput - resultingMinOutput) / (upperVal - lowerVal);
            // In the example the line runs from -40 at 25 to 0 at 75, so its slope is 40/50 = 0.8,
            // and both curves take this slope at their shared end.
            segments = new List<Segment>();
            if (specifiedLower)
            {
                // Lower segment
                segments.Add(CreateLowerSegment(MinInput, MinInput + (relativeInputRange * InterpolationFraction), MinOutput, interpolateLowerLimit, linearSlope));
            }

            // The line is stored as a quadratic with A2 = 0. A0 is its value at input zero: -40 -
            // 0.8 × 25 = -60 in the example.
            segments.Add(new Segment
            {
                MinInput = lowerVal,
                MaxInput = upperVal,
                MinOutput = resultingMinOutput,
                MaxOutput = resultingMaxOutput,
                A0 = resultingMinOutput - (linearSlope * lowerVal),
                A1 = linearSlope,
                A2 = 0.0
            });

            if (specifiedUpper)
            {
                // Upper segment
                segments.Add(CreateUpperSegment(MaxInput - (relativeInputRange * InterpolationFraction), MaxInput, interpolateUpperLimit, MaxOutput, linearSlope));
            }
        }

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

        /// <summary>
        /// Builds y = A2·x² + A1·x + A0 through both end points, with slope linearSlope at
        /// minInput, where the curve meets the line. A2 is the average slope minus linearSlope,
        /// divided by the width. Example: A2 = (10/25 - 0.8)/25 = -0.016, A1 = 0.8 - 2·75·(-0.016)
        /// = 3.2, A0 = -150, giving 0 at 75 and 10 at 100.
        /// </summary>
        private static Segment CreateUpperSegment(double minInput, double maxInput, double minOutput, double maxOutput, double linearSlope)
        {
            double cRange = maxInput - minInput;

            double a2 = ((((maxOutput - minOutput) / cRange) - linearSlope) / cRange);
            double a1 = linearSlope - (2.0 * minInput * a2);
            double a0 = minOutput - (minInput * (a1 + (minInput * a2)));

            return new Segment { MinInput = minInput, MaxInput = maxInput, MinOutput = minOutput, MaxOutput = maxOutput, A0 = a0, A1 = a1, A2 = a2 };
        }

        /// <summary>
        /// Builds the quadratic through both end points with slope linearSlope at maxInput. The
        /// local a0 is the slope at minInput (twice the average slope minus linearSlope), and the
        /// local a3 is the constant term stored as A0. Example: average 60/25 = 2.4, start slope
        /// 4.0, A2 = (0.8 - 2.4)/25 = -0.064, A1 = 4.0, A0 = -100, giving -40 at 25.
        /// </summary>
        private static Segment CreateLowerSegment(double minInput, double maxInput, double minOutput, double maxOutput, double linearSlope)
        {
            double cRange = maxInput - minInput;
            double outRange = maxOutput - minOutput;

            double a0 = (2.0 * outRange / cRange) - linearSlope;
            double a2 = ((linearSlope - (outRange / cRange)) / cRange);
            double a1 = a0 - (2.0 * minInput * a2);
            double a3 = minOutput - (minInput * (a0 - (minInput * a2)));

            return new Segment { MinInput = minInput, MaxInput = maxInput, MinOutput = minOutput, MaxOutput = maxOutput, A0 = a3, A1 = a1, A2 = a2 };
        }

        public double MapToOutput(double actionValue)
        {
            // Bounds are inclusive, so at a shared end the earlier segment in the list wins, and
            // both give the same value there. An input outside every segment yields MinOutput on
            // either side.
            var segment = segments.FirstOrDefault(seg => actionValue >= seg.MinInput && actionValue <= seg.MaxInput);
            double dbValue = segment == null ? MinOutput : (segment.A2 * actionValue * actionValue) + (segment.A1 * actionValue) + segment.A0;

            // Very fine rounding
            if (dbValue > MaxOutput && dbValue - MaxOutput < 0.0001)
            {
                // Only overshoots smaller than 0.0001 snap back to the bound; larger ones pass
                // through unchanged.
                dbValue = MaxOutput;
            }

            if (dbValue < MinOutput && MinOutput - dbValue < 0.0001)
            {
                dbValue = MinOutput;
            }

            return dbValue;
        }

        public double MapToInput(double formValue)
        {
            // Finds the first segment whose output bounds contain the value; a value outside all
            // of them yields MinInput.
            var segment = segments.FirstOrDefault(seg => formValue >= seg.MinOutput && formValue <= seg.MaxOutput);
            double actionValue;

            if (segment == null)
            {
                actionValue = MinInput;
            }
            else if (segment.A2.Equals(0.0))
            {
                // A straight segment inverts y = A1·x + A0 directly.
                actionValue = (formValue - segment.A0) / segment.A1;
            }
            else
            {
                // Quadratic formula for A2·x² + A1·x + (A0 - y) = 0, taking the +√ root. Example
                // on the lower curve with y = -40: the discriminant is 16 - 4·(-0.064)·(-60) =
                // 0.64, and the root is (-4 + 0.8)/(-0.128) = 25.
                actionValue = (-segment.A1 + Math.Sqrt((segment.A1 * segment.A1) - (4.0 * segment.A2 * (segment.A0 - formValue)))) / (2.0 * segment.A2);
            }

            // Very fine rounding
            if (actionValue > MaxInput && actionValue - MaxInput < 0.0001)
            {
                actionValue = MaxInput;
            }

            if (actionValue < MinInput && MinInput - actionValue < 0.0001)
            {
                actionValue = MinInput;
            }

            return actionValue;
        }

        /// <summary>
        /// One piece of the mapping: the input and output bounds it covers and the coefficients of
        /// y = A2·x² + A1·x + A0.
        /// </summary>
        private class Segment
        {
            private double minOutput;

            private double maxOutput;

            private double minInput;

            private double maxInput;

            private double a0;

            private double a1;

            private double a2;

            public Segment()
            {
            }

            public double MinOutput
            {
                get => minOutput;

                set => minOutput = value;
            }

            public double MaxOutput
            {
                get => maxOutput;

                set => maxOutput = value;
            }

            public double MinInput
            {
                get => minInput;

                set => minInput = value;
            }

            public double MaxInput
            {
                get => maxInput;

                set => maxInput = value;
            }

            public double A0
            {
                get => a0;

                set => a0 = value;
            }

            public double A1
            {
                get => a1;

                set => a1 = value;
            }

            public double A2
            {
                get => a2;

                set => a2 = value;
            }
        }
    }
}
