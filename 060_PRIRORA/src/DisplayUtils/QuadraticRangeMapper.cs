/*
 * Maps an input range onto an output range with up to three pieces: a straight middle line and,
 * when a knee output is given, a quadratic at the low or high end (or both), each covering a
 * quarter of the input range. The constructor builds the pieces once into an ordered list. Map
 * evaluates the piece whose input bounds contain the value, and InverseMap solves the piece whose
 * output bounds contain it. Each end quadratic meets the middle line with the same slope, so the
 * curve has no corner at a knee.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// A pair of quadratic functions bolted together, to map between two ranges, for a display element
    /// </summary>
    /// <remarks>
    /// This is for conversions that are not simply linear and in which there may be a region where
    /// the usual algorithm ch<b>ugs</b> towards Infinity.
    /// There are three end-points and one intermediate point.  The resulting output is defined by
    /// the quadratic that covers the relevant part of the input data.
    /// </remarks>
    internal class QuadraticRangeMapper
    {
        /// <summary>
        /// Share of the whole input range given to each end quadratic when its knee is used; 0.25
        /// puts the knees a quarter and three quarters of the way along the input.
        /// </summary>
        private const double TransitionFraction = 0.25;

        /// <summary>
        /// One piece of the mapping, evaluated as A2*x^2 + A1*x + A0 on the absolute input x, not
        /// on an offset from MinInput. Its input bounds select it in Map and its output bounds
        /// select it in InverseMap.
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

            public double MinOutput
            {
                get { return this.minOutput; }
                set { this.minOutput = value; }
            }

            public double MaxOutput
            {
                get { return this.maxOutput; }
                set { this.maxOutput = value; }
            }

            public double MinInput
            {
                get { return this.minInput; }
                set { this.minInput = value; }
            }

            public double MaxInput
            {
                get { return this.maxInput; }
                set { this.maxInput = value; }
            }

            public double A0
            {
                get { return this.a0; }
                set { this.a0 = value; }
            }

            public double A1
            {
                get { return this.a1; }
                set { this.a1 = value; }
            }

            public double A2
            {
                get { return this.a2; }
                set { this.a2 = value; }
            }
        }

        /// <summary>
        /// Pieces in ascending input order: lower (if any), middle, upper (if any). Map and
        /// InverseMap take the first match, so at a shared boundary the earlier piece wins; both
        /// pieces give the same value there.
        /// </summary>
        readonly List<Segment> segments;

        private Double minInput;

        private Double maxInput;

        private Double minOutput;

        private Double maxOutput;

        /// <summary>
        /// A NaN knee leaves that end linear, so with both knees NaN the single middle line runs
        /// straight from (minInput, minOutput) to (maxInput, maxOutput). Example: inputs 0..100,
        /// outputs 0..100, knees 30 and 70 give a middle line from (25, 30) to (75, 70), a lower
        /// quadratic from (0, 0) to (25, 30) and an upper one from (75, 70) to (100, 100).
        /// </summary>
        public QuadraticRangeMapper(double minInput, double maxInput, double minOutput, double maxOutput, double lowerKneeOutput = Double.NaN, double upperKneeOutput = Double.NaN)
        {
            this.MinInput  = minInput;
            this.MaxInput  = maxInput;
            this.MinOutput = minOutput;
            this.MaxOutput = maxOutput;

            var range  = this.MaxInput  - this.MinInput ;
            var doA    = !Double.IsNaN(lowerKneeOutput);
            var doB    = !Double.IsNaN(upperKneeOutput);
            double midMin;
            double midMax;
            double minOut;
            double maxOut;
            if (doA)
            {
                midMin = this.MinInput + range * TransitionFraction;
                minOut = lowerKneeOutput;
            }
            else
            {
                midMin =   this.MinInput;
                minOut = MinOutput;
            }
            if (doB)
            {
                midMax = MaxInput - range * TransitionFraction;
                maxOut = upperKneeOutput;
            }
            else
            {
                midMax =   MaxInput;
                maxOut = MaxOutput;
            }
            // Slope of the middle line between its end points; the end quadratics are built to
            // match it, so the joins are smooth. In the constructor example it is (70 - 30)/(75 -
            // 25) = 0.8.
            var slopeMid = (maxOut-minOut)/(midMax-midMin);
            this.segments = new List<Segment>();
            if (doA)
                this.segments.Add(CreateLowerSegment(MinInput, MinInput + range*TransitionFraction, MinOutput, lowerKneeOutput, slopeMid));
            // The middle line as A1*x + A0, with A0 = minOut - slope*midMin so the line passes
            // through (midMin, minOut); in the example A0 = 30 - 0.8*25 = 10.
            this.segments.Add(new Segment {MinInput = midMin, MaxInput = midMax, MinOutput = minOut, MaxOutput = maxOut, A0 = (minOut - slopeMid*midMin), A1 = slopeMid, A2 = 0});
            if (doB)
                this.segments.Add(CreateUpperSegment(MaxInput - range * TransitionFraction, MaxInput, upperKneeOutput, MaxOutput, slopeMid));
        }

        public Double MinInput
        {
            get { return this.minInput;  }
            private set { this.minInput = value; }
        }

        public Double MaxInput
        {
            get { return this.maxInput;  }
            private set { this.maxInput = value; }
        }

        public Double MinOutput
        {
            get { return this.minOutput;  }
            private set { this.minOutput = value; }
        }

        public Double MaxOutput
        {
            get { return this.maxOutput;  }
            private set { this.maxOutput = value; }
        }

        /// <summary>
        /// Builds the quadratic through (startInput, startOutput) and (endInput, endOutput) whose
        /// slope at startInput equals the given slope, so it continues the middle line. Around
        /// startInput it is startOutput + slope*t + A2*t^2, with A2 chosen so that t = range lands
        /// on endOutput; A1 and A0 expand that into absolute x. Example: start 75, end 100, outputs
        /// 70 to 100, slope 0.8 give A2 = (1.2 - 0.8)/25 = 0.016, A1 = -1.6 and A0 = 100.
        /// </summary>
        private static Segment CreateUpperSegment(double startInput, double endInput, double startOutput, double endOutput, double slope)
        {
            var   range = endInput - startInput;
            var height =   endOutput - startOutput;
            var   A2 = ((height/range) - slope)/range;
            var   A1 =  slope  - 2.0*startInput*A2;
            var   A0 =  startOutput  - startInput*(A1 + startInput*A2);
            return (new Segment{ MinInput = startInput, MaxInput = endInput, MinOutput = startOutput, MaxOutput = endOutput, A0 = A0, A1 = A1, A2 = A2 });
        }

        /// <summary>
        /// Builds the quadratic through both end points whose slope at endInput equals the given
        /// slope, so the middle line carries on from it. Around startInput it is startOutput + A1*t
        /// + A2*t^2, where the local A1 is the slope at the start. The local A0 then holds the
        /// absolute x coefficient and C the constant, which is why they are stored as A1 and A0.
        /// Example: start 0, end 25, outputs 0 to 30, slope 0.8 give local A1 = 2.4 - 0.8 = 1.6 and
        /// A2 = -0.016.
        /// </summary>
        private static Segment CreateLowerSegment(double startInput, double endInput, double startOutput, double endOutput, double slope)
        {
            var range = endInput - startInput;
            var height = endOutput - startOutput;
            var A1 = (2.0 * height / range - slope);
            var A2 = (slope - height / range) / range;
            var A0 = A1 - 2.0 * startInput * A2;
            var C  = startOutput - startInput * (A1 - startInput * A2);
            return (new Segment { MinInput = startInput, MaxInput = endInput, MinOutput = startOutput, MaxOutput = endOutput, A0 = C, A1 = A0, A2 = A2 });
        }

        /// <summary>
        /// Apply the required quadratic mapping function to the input argument.
        /// </summary>
        /// <returns>the corresponding output value</returns>
        public double Map(double input)
        {
            // Any input that no piece covers, whether below MinInput, above MaxInput or NaN, gets
            // MinOutput.
            Segment f = this.segments.FirstOrDefault(s => (input >= s.MinInput) && (input <= s.MaxInput));
            double result;
            if (f == null)
            {
                result = MinOutput;
            }
            else
            {
                // In the constructor example, Map(90) uses the upper piece: 0.016*8100 - 1.6*90 +
                // 100 = 85.6.
                result = (f.A2 * input * input) + (f.A1 * input) + f.A0;
            }
            // Snaps results that overshoot a bound by less than 0.0001, as rounding in the
            // polynomial can do; larger overshoots are returned as computed.
            if ((result > MaxOutput) && (result - MaxOutput < 0.0001))
                result = MaxOutput;
            if ((result < MinOutput) && (MinOutput - result < 0.0001))
                result = MinOutput;
            return (result);
        }

        /// <summary>
        /// Apply the required inverse quadratic mapping function to the argument,
        /// which selects the correct inverse range that yields the right range for the
        /// final output (which becomes the input to the inverse).
        /// </summary>
        /// <returns>the corresponding output value</returns>
        public double InverseMap(double output)
        {
            // Any output outside every piece's output bounds gets MinInput.
            Segment f = this.segments.FirstOrDefault(s => (output >= s.MinOutput) && (output <= s.MaxOutput));
            double result;
            if (f == null)
            {
                result = MinInput;
            }
            else if (f.A2.Equals(0))
            {
                // A straight piece is inverted directly from A1*x + A0 = output.
                result = (output - f.A0)/f.A1;
            }
            else
            {
                // Solves A2*x^2 + A1*x + (A0 - output) = 0 and takes the root with +sqrt. In the
                // example, output 30 on the lower piece gives sqrt(2.56 - 1.92) = 0.8 and (-1.6 +
                // 0.8)/(-0.032) = 25, the knee input.
                var root = Math.Sqrt(f.A1 * f.A1 - 4.0 * f.A2 * (f.A0 - output));
                result = (-f.A1 + root) / (2.0 * f.A2);
            }
            // The same 0.0001 snapping as Map, applied to the input bounds.
            if ((result > MaxInput) && (result - MaxInput < 0.0001))
                result = MaxInput;
            if ((result < MinInput) && (MinInput - result < 0.0001))
                result = MinInput;
            return (result);
        }
    }




}
