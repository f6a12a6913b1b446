using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Represents a function of one variable with up to 2 cutover points and 3 quadratic functions,
    /// the derivative of which is continuous except at the cutover points.
    /// </summary>
    /// <remarks>
    /// Useful to map RealValue to front-panel display values.
    /// 
    /// For instance when horizontally panning a surround panner, the display values are not
    /// linear with respect to RealValue, so the mapping cannot be done by a single linear function.
    /// Therefore a function is needed to convert each RealValue to a pre-determined output.
    /// 
    /// The map converts RealValue(s) to a display output, F(RealValue) = displayOutput,
    /// and back again.
    /// </remarks>
    
    internal class PiecewiseMap
    {
        #region Constants

        /// <summary>
        /// Each cutover segment takes a quarter of the input range. For input 0..100, the curves
        /// cover 0..25 and 75..100.
        /// </summary>
        private const double CutoverFraction = 0.25;

        #endregion

        #region Member variables
        private double minInput;
        private double maxInput;
        private double minOutput;
        private double maxOutput;
        private readonly List<QuadraticSegment> segments;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for a piecewise mapping function.
        /// </summary>
        /// <param name="minimumInput">Minimum input to the function</param>
        /// <param name="maximumInput">Maximum input to the function</param>
        /// <param name="minimumOutput">Minimum output of the function</param>
        /// <param name="maximumOutput">Maximum output of the function</param>
        /// <param name="cutoverOuterMin">Optional cutover point on the minimum side of the function
        /// If no min cutover exists set cutoverOuterMin = Double.NaN</param>
        /// <param name="cutoverOuterMax">Optional cutover point on the maximum side of the function
        /// If no max cutover exists set cutoverOuterMax = Double.NaN</param>
        public PiecewiseMap(double minimumInput, double maximumInput, double minimumOutput, double maximumOutput,
                                      double cutoverOuterMin = Double.NaN, double cutoverOuterMax = Double.NaN)
        {
            MinInput = minimumInput;
            MaxInput = maximumInput;
            MinOutput = minimumOutput;
            MaxOutput = maximumOutput;

            // Inputs are assumed ascending. A zero range divides by zero when the slope is
            // computed.
            var range = MaxInput - MinInput;

            bool hasMin = !Double.IsNaN(cutoverOuterMin);
            bool hasMax = !Double.IsNaN(cutoverOuterMax);

            double important;
            double outputText;
            double noTime;

            if (hasMin)
            {
                // With a min cutover, the linear middle starts a quarter of the way in, at output
                // cutoverOuterMin. Without one, it starts at the range ends.
                important = MinInput + range * CutoverFraction;
                noTime = cutoverOuterMin;
            }
            else
            {
                important = MinInput;
                noTime = MinOutput;
            }

            double intOutput;
            if (hasMax)
            {
                outputText = MaxInput - range * CutoverFraction;
                intOutput = cutoverOuterMax;
            }
            else
            {
                outputText = MaxInput;
                intOutput = MaxOutput;
            }

            // The middle line's slope is passed to both curves, so the derivative stays continuous
            // where the segments join.
            var middleSlope = (intOutput - noTime) / (outputText - important);

            segments = new List<QuadraticSegment>();
            if (hasMin)
            {
                // Segments are appended in input order. Map and InverseMap take the first match,
                // so a shared boundary resolves to the lower segment.
                segments.Add(CreateMinSegment(MinInput, MinInput + range * CutoverFraction, MinOutput, cutoverOuterMin, middleSlope));
            }

            segments.Add(new QuadraticSegment()
                                {
                                    MinInput = important,
                                    MaxInput = outputText,
                                    MinOutput = noTime,
                                    MaxOutput = intOutput,
                                    A0 = noTime - middleSlope * important,
                                    A1 = middleSlope,
                                    A2 = 0
                                });

            if (hasMax)
            {
                segments.Add(CreateMaxSegment(MaxInput - range * CutoverFraction, MaxInput, cutoverOuterMax, MaxOutput, middleSlope));
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Minimum value allowed as input (e.g. RealValue)
        /// </summary>
        public double MinInput
        {
            get { return minInput; }
            private set { minInput = value; }
        }

        /// <summary>
        /// Maximum value allowed as input (e.g. RealValue)
        /// </summary>
        public double MaxInput
        {
            get { return maxInput; }
            private set { maxInput = value; }
        }

        /// <summary>
        /// Minimum value allowed as output (e.g. understandable display value)
        /// </summary>
        public double MinOutput
        {
            get { return minOutput; }
            private set { minOutput = value; }
        }

        /// <summary>
        /// Maximum value allowed as output (e.g. understandable display value)
        /// </summary>
        public double MaxOutput
        {
            get { return maxOutput; }
            private set { maxOutput = value; }
        }

        #endregion

        #region Method to construct quadratic functions

        /// <summary>
        /// Establishes a quadratic function through two points whose slope
        /// at the first point equals the given slope.
        /// </summary>
        /// <param name="startInput">First point</param>
        /// <param name="endInput">Second point; endInput > startInput</param>
        /// <param name="startOutput">Output at startInput</param>
        /// <param name="endOutput">Output at endInput</param>
        /// <param name="slope">Slope at startInput</param>
        /// <returns></returns>
        private static QuadraticSegment CreateMaxSegment(double startInput, double endInput, double startOutput,
                                                        double endOutput, double slope)
        {
            var deltaInput = endInput - startInput;
            // The curve is startOutput + slope*d + aTwo*d² with d = x - startInput, expanded into
            // plain polynomial coefficients.
            var aTwo = ((endOutput - startOutput) / deltaInput - slope) / deltaInput;
            var aOne = (slope - 2.0 * startInput * aTwo);
            var aZero = (startOutput - startInput * (aOne + startInput * aTwo));
            return new QuadraticSegment()
           {
               MinInput = startInput,
               MaxInput = endInput,
               MinOutput = startOutput,
               MaxOutput = endOutput,
               A0 = aZero,
               A1 = aOne,
               A2 = aTwo
           };
        }

        /// <summary>
        /// Establishes a quadratic function through two points whose slope
        /// at the second point equals the given slope.
        /// </summary>
        /// <param name="startInput">First point</param>
        /// <param name="endInput">Second point; endInput > startInput</param>
        /// <param name="startOutput">Output at startInput</param>
        /// <param name="endOutput">Output at endInput</param>
        /// <param name="slope">Slope at endInput</param>
        /// <returns></returns>
        private static QuadraticSegment CreateMinSegment(double startInput, double endInput, double startOutput,
                                                          double endOutput, double slope)
        {
            var deltaInput = endInput - startInput;
            var deltaOutput = endOutput - startOutput;
            // Here the slope is matched at endInput. Solving gives aTwo = (slope - Δy/Δx)/Δx.
            var aOne = (2.0 * deltaOutput / deltaInput - slope);
            var aTwo = (slope - deltaOutput / deltaInput) / deltaInput;
            // Despite its name, aZero holds the linear coefficient, and nZero holds the constant.
            var aZero = (aOne - 2.0 * startInput * aTwo);
            var nZero = startOutput - startInput * (aOne - startInput * aTwo);
            return new QuadraticSegment()
            {
                MinInput = startInput,
                MaxInput = endInput,
                MinOutput = startOutput,
                MaxOutput = endOutput,
                A0 = nZero,
                A1 = aZero,
                A2 = aTwo
            };
        }

        #endregion

        #region Methods that invert mappings
        /// <summary>
        /// Mapping function from input to output
        /// </summary>
        /// <param name="input">Input argument to the mapping function</param>
        /// <returns>Mapped image</returns>
        public double Map(double input)
        {
            PriroraAssert.Assert(MinInput <= input);
            PriroraAssert.Assert(input <= MaxInput);

            // Returns null only when the segments leave a gap; the assert reports that case and
            // the minimum output is returned.
            var mapping = (from p in segments where input >= p.MinInput && input <= p.MaxInput select p).FirstOrDefault();
            if (mapping == null)
            {
                PriroraAssert.Assert(false, "Error setting up mapping regions");
                return MinOutput;
            }

            var output = mapping.A2 * input * input + mapping.A1 * input + mapping.A0;

            // snap values just outside the range onto its limits
            if (output > MaxOutput && (output - MaxOutput) < 0.0001) output = MaxOutput;
            if (output < MinOutput && (MinOutput - output) < 0.0001) output = MinOutput;
            return output;
        }

        /// <summary>
        /// Mapping function from output to input
        /// </summary>
        /// <param name="output">output to find the image of</param>
        /// <returns>Mapped image</returns>
        public double InverseMap(double output)
        {
            PriroraAssert.Assert(MinOutput <= output);
            PriroraAssert.Assert(output <= MaxOutput);

            // Matching by output range assumes every segment's output increases with its input.
            var mapping = (from p in segments where output >= p.MinOutput && output <= p.MaxOutput select p).FirstOrDefault();
            if (mapping == null)
            {
                PriroraAssert.Assert(false, "Error setting up mapping regions");
                return MinInput;
            }

            // Takes the "+" root of the quadratic. That root is the increasing branch only when A2
            // is positive; a linear segment is solved directly.
            var input = mapping.A2.Equals(0.0)
                                   ? (output - mapping.A0)/mapping.A1
                                   : ((-mapping.A1 + Math.Sqrt(mapping.A1*mapping.A1 - 4.0*mapping.A2*(mapping.A0 - output)))/(2.0*mapping.A2));

            // snap values just outside the range onto its limits
            if (input > MaxInput && (input - MaxInput) < 0.0001) input = MaxInput;
            if (input < MinInput && (MinInput - input) < 0.0001) input = MinInput;
            return input;
        }

        #endregion
        /// <summary>
        /// Holds one piece y = A2*x² + A1*x + A0 over [MinInput, MaxInput], plus its end outputs
        /// used for the inverse lookup.
        /// </summary>
        private class QuadraticSegment
        {
            private double minOutput;
            private double maxOutput;
            private double minInput;
            private double maxInput;
            private double a0;
            private double a1;
            private double a2;

            public QuadraticSegment()
            {
            }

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
