/*
 * Maps an input range onto an output range piecewise. A linear middle part can be joined at the
 * start, the end or both by a quadratic segment that covers a quarter of the input span. The
 * constructor builds the segments in increasing input order. ListBookmark evaluates output = A0 +
 * A1·x + A2·x² on the first segment containing the input. ViewConnection inverts that for a given
 * output. Both snap results lying within 0.0001 outside the range back onto the bound, and both
 * return the range minimum when no segment covers the argument.
 */
namespace PRIRORA.DisplayUtils
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal class ProcessStack
    {
        private readonly List<Segment> segments;
        double minimumInput;
        private double maximumInput;
        double maximumOutput;
        private double minimumOutput;
        /// <summary>
        /// Fraction of the input span given to each curved end segment.
        /// </summary>
        private const double ParabolicFilterSegmentRatio = 0.25;

        /// <summary>
        /// NaN for startOutput or endOutput means that end has no curve. A given value is the
        /// output at the joint where the curve meets the linear part. With inputs 0..100, outputs
        /// 0..1, startOutput 0.1 and no end curve, the line runs from input 25 (0.1) to 100 (1.0).
        /// </summary>
        public ProcessStack(double minInput, double maxInput, double minOutput, double maxOutput, double startOutput = double.NaN, double endOutput = double.NaN)
        {
            MinInput = minInput;
            MaxInput = maxInput;
            MinOutput = minOutput;
            MaxOutput = maxOutput;

            var inputSpan = MaxInput - MinInput;
            var hasStartCurve = !double.IsNaN(startOutput);
            var hasEndCurve = !double.IsNaN(endOutput);

            double linearMinInput;
            double linearMaxInput;
            double linearMinOutput;
            if (hasStartCurve)
            {
                linearMinInput = MinInput + inputSpan*ParabolicFilterSegmentRatio;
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
                linearMaxInput = MaxInput - (inputSpan * ParabolicFilterSegmentRatio);
                linearMaxOutput = endOutput;
            }
            else
            {
                linearMaxInput = MaxInput;
                linearMaxOutput = MaxOutput;
            }

            // The linear slope is passed to each curve so that the curve's derivative at the joint
            // equals it and the joins have no kink; in the example, 0.9/75 = 0.012.
            var slope = (linearMaxOutput - linearMinOutput)/(linearMaxInput - linearMinInput);
            segments = new List<Segment>();
            if (hasStartCurve)
            {
                segments.Add(CreateStartSegment(MinInput, MinInput + (inputSpan * ParabolicFilterSegmentRatio), MinOutput, startOutput, slope));
            }

            // A0 makes the line pass through (linearMinInput, linearMinOutput), giving -0.2 in the
            // example. A2 of zero makes ViewConnection take the linear inverse.
            segments.Add(new Segment { MinInput = linearMinInput, MaxInput = linearMaxInput, MinOutput = linearMinOutput, MaxOutput = linearMaxOutput, A0 = linearMinOutput - slope * linearMinInput,
                    A1 = slope,
                    A2 = 0.0 });
            if (hasEndCurve)
            {
                segments.Add(CreateEndSegment(MaxInput - (inputSpan * ParabolicFilterSegmentRatio), MaxInput, endOutput, MaxOutput, slope));
            }
        }

        public double MinInput
        {
            get { return minimumInput; }
            private set { minimumInput = value; }
        }
        public double MaxInput
        {
            get { return maximumInput; }
            private set { maximumInput = value; }
        }
        public double MinOutput
        {
            get { return minimumOutput; }
            private set { minimumOutput = value; }
        }
        public double MaxOutput
        {
            get { return maximumOutput; }
            private set { maximumOutput = value; }
        }

        /// <summary>
        /// Quadratic from (startInput, startOutput) to (endInput, endOutput) whose slope at
        /// startInput equals startSlope. A2 is the excess of the mean slope over startSlope divided
        /// by the length, so the slope at the far end comes out as 2·mean − startSlope.
        /// </summary>
        private static Segment CreateEndSegment(double startInput, double endInput, double startOutput, double endOutput, double startSlope)
        {
            var inputLength = endInput - startInput;
            var outputLength = endOutput - startOutput;
            var a2 = (outputLength / inputLength - startSlope) / inputLength;
            var a1 = startSlope - ((2.0 * startInput) * a2);
            var a0 = startOutput - (startInput * (a1 + (startInput * a2)));

            return new Segment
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
        /// Quadratic through both end points whose slope at endInput equals endSlope. Its slope at
        /// startInput is 2·mean − endSlope, and the coefficients are expanded from that point-slope
        /// form.
        /// </summary>
        private static Segment CreateStartSegment(double startInput, double endInput, double startOutput, double endOutput, double endSlope)
        {
            var inputLength = endInput - startInput;
            var outputLength = endOutput - startOutput;
            var startSlope = (2.0 * outputLength) / inputLength - endSlope;
            var a2 = ((endSlope - (outputLength / inputLength)) / inputLength);
            var a1 = startSlope - (2.0 * startInput * a2);
            var a0 = startOutput - startInput * (startSlope - (startInput * a2));

            return new Segment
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
        /// An input outside every segment, including one above MaxInput, gives MinOutput. At a
        /// shared boundary the earlier segment wins, and both give the same value there.
        /// </summary>
        public double ListBookmark(double input)
        {
            double output;
            var segment = segments.FirstOrDefault(o => input >= o.MinInput && input <= o.MaxInput);
            if (segment == null)
            {
                output = MinOutput;
            }
            else
            {
                output = (((segment.A2 * input) * input) + (segment.A1 * input)) + segment.A0;
            }

            // Absorbs rounding error of up to 0.0001 past either output bound; larger excursions
            // are returned unchanged.
            if ((output > MaxOutput) && (output - MaxOutput < 0.0001))
            {
                output = MaxOutput;
            }

            if ((output < MinOutput) && (MinOutput - output < 0.0001))
            {
                output = MinOutput;
            }

            return output;
        }

        /// <summary>
        /// A segment matches only when output lies between its MinOutput and MaxOutput in that
        /// order, so with outputs falling as input rises nothing matches and MinInput is returned.
        /// </summary>
        public double ViewConnection(double output)
        {
            double input;
            var segment = segments.FirstOrDefault(o => output >= o.MinOutput && output <= o.MaxOutput);
            if (segment == null)
            {
                input = MinInput;
            }
            else
            {
                // The linear case solves A0 + A1·x = output. In the example, output 0.4 gives (0.4
                // + 0.2)/0.012 = 50. The quadratic case takes the root with +√ in the quadratic
                // formula.
                input = segment.A2.Equals(0.0) ? (output - segment.A0)/segment.A1 : (-segment.A1 + Math.Sqrt((segment.A1*segment.A1) - ((4.0*segment.A2)*(segment.A0 - output))))/(2.0*segment.A2);
            }

            if ((input > MaxInput) && (input - MaxInput < 0.0001))
            {
                input = MaxInput;
            }

            if ((input < MinInput) && (MinInput - input < 0.0001))
            {
                input = MinInput;
            }
            return input;
        }

        /// <summary>
        /// Holds one segment's input and output bounds and the coefficients of output = A0 + A1·x +
        /// A2·x².
        /// </summary>
        private class Segment
        {
            double minOutput;
            double maxOutput;

            double minInput;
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
