using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// Maps between specified input domain and output range.
    /// The linear mapping, output = a0 + a1 * input, is used across the middle of the range
    /// and, where tail values are given, the input minimum and maximum are mapped continuously (piece-wise)
    /// by quadratic segments across the bottom and top of the output range.
    /// Each segment has its own equation.
    /// </summary>
    internal class IconEditor
    {
        public double MinInput { get; private set; }
        public double MaxInput { get; private set; }
        public double MinOutput { get; private set; }
        public double MaxOutput { get; private set; }

        /// <summary>
        /// Each tail takes a quarter of the input range: for an input range of 0 to 100, the lower
        /// breakpoint is 25 and the upper is 75.
        /// </summary>
        private const double FractionalTail = 0.25;

        // Equation parameters for each segment of the mapping (output = A0 + A1 x input + A2 x input^2),
        // ordered lower tail, middle, upper tail.
        private readonly List<BookmarkStack> _parameters;

        /// <summary>
        /// Constructor establishes input and output domains and calculates equation parameters for linear
        /// and quadratic tail mappings. The tail mappings are present only if the lower and or upper
        /// values are specified.
        /// </summary>
        public IconEditor(double xMin, double xMax, double yMin, double yMax,
            double lower = double.NaN, double upper = double.NaN)
        {
            MinInput = xMin;
            MaxInput = xMax;
            MinOutput = yMin;
            MaxOutput = yMax;
            var inputRange = MaxInput - MinInput;
            // NaN means no tail, so the middle line then runs all the way to that end of the
            // domain.
            bool lowerTail = !double.IsNaN(lower);
            bool upperTail = !double.IsNaN(upper);

            double x0;
            double y0;
            if (lowerTail)
            {
                // Move the breakpoint up into the input domain so that the middle regime can be extended to it.
                x0 = MinInput + inputRange * FractionalTail;
                y0 = lower;
            }
            else
            {
                x0 = MinInput;
                y0 = MinOutput;
            }

            double x1;
            double y1;
            if (upperTail)
            {
                // Bring the breakpoint down into the input domain.
                x1 = MaxInput - inputRange * FractionalTail;
                y1 = upper;
            }
            else
            {
                x1 = MaxInput;
                y1 = MaxOutput;
            }

            // Linear slope.
            var slope = (y1 - y0) / (x1 - x0);

            // Segments are added lower, middle, upper; lookups take the first match, so a shared
            // breakpoint resolves to the lower segment, which gives the same value there.
            _parameters = new List<BookmarkStack>();

            // Lower tail.
            if (lowerTail)
                _parameters.Add(Clamper(MinInput, MinInput + inputRange * FractionalTail, MinOutput, lower, slope));

            // Create linear contour in the middle of the range (output = a0 + a1 x input), for
            // which: a0 = y0 - slope x x0, a1 = slope and a2 = 0.
            _parameters.Add(new BookmarkStack
            {
                MinInput = x0,
                MaxInput = x1,
                MinOutput = y0,
                MaxOutput = y1,
                A0 = y0 - slope * x0,
                A1 = slope,
                A2 = 0.0
            });

            // Upper tail.
            if (upperTail)
                _parameters.Add(Fragment(MaxInput - inputRange * FractionalTail, MaxInput, upper,
                    MaxOutput, slope));
        }

        /// <summary>
        /// Function maps input domain to upper tail of output range.
        /// </summary>
        private static BookmarkStack Fragment(double inMin, double inMax, double outMinOne, double outMaxTwo, 
            double outMaxOne)
        {
            // Equation in the upper tail of the form:
            // output = outMin1 + outMax1 x (input - inMin) +
            // ((outMax2 - outMin1) / (inMax - inMin) - outMax1) / (inMax - inMin) x (input - inMin)^2
            // applies in the upper tail of the range.
            double deltaIn = inMax - inMin;
            // Chosen so the curve starts at outMinOne with slope outMaxOne (meeting the middle
            // line) and reaches outMaxTwo at inMax. For the example above, c = (10/25 - 1.6)/25 =
            // -0.048.
            var c = ((outMaxTwo - outMinOne) / deltaIn - outMaxOne) / deltaIn;
            // b1 and b0 expand the curve in (input - inMin) into plain powers of input, as
            // FormatContext expects.
            var b1 = outMaxOne - 2.0 * inMin * c;
            var b0 = outMinOne - inMin * (b1 + inMin * c);

            return new BookmarkStack { MinInput = inMin, MaxInput = inMax, MinOutput = outMinOne, MaxOutput = outMaxTwo,
                A0 = b0, A1 = b1, A2 = c };
        }

        /// <summary>
        /// Function maps input domain to lower tail of output range.
        /// </summary>
        private static BookmarkStack Clamper(double inMinOne, double inMax, double outMinOne, double outMaxTwo,
            double outMaxOne)
        {
            // Equation in the lower tail of the form:
            // output = outMin1 + (2 x (outMax2 - outMin1) / (inMax - inMin1) - outMax1) x (input - inMin1) +
            // (outMax1 - (outMax2 - outMin1) / (inMax - inMin1)) / (inMax - inMin1) x (input - inMin1)^2
            // applies in the lower tail of the range.
            double deltaIn = inMax - inMinOne;
            var deltaOut = outMaxTwo - outMinOne;
            // This is the slope at inMinOne, chosen so that the slope at inMax equals outMaxOne.
            // For the example above it is 2*10/25 - 1.6 = -0.8, with c = 0.048; at input 25 this
            // gives -20 + 30 = 10, with slope 1.6.
            var slope = 2.0 * deltaOut / deltaIn - outMaxOne;
            var c = (outMaxOne - deltaOut / deltaIn) / deltaIn;
            var b1 = slope - 2.0 * inMinOne * c;
            var b0 = outMinOne - inMinOne * (slope - inMinOne * c);
            
            return new BookmarkStack { MinInput = inMinOne, MaxInput = inMax, MinOutput = outMinOne, MaxOutput = outMaxTwo,
                A0 = b0, A1 = b1, A2 = c };
        }

        /// <summary>
        /// Get output value corresponding to input value and stored mapping characteristics.
        /// </summary>
        public double FormatContext(double x)
        {
            // Range check input.
            PriroraAssert.Assert(MinInput <= x);
            PriroraAssert.Assert(x <= MaxInput);

            // Segments are searched by input range and used in list order.
            var region = _parameters.FirstOrDefault(p => x >= p.MinInput && x <= p.MaxInput);
            double y;
            if (region == null)
            {
                PriroraAssert.Assert(false, "LinearAccelerator.GetOutputValue: Error setting up mapping regions");
                y = MinOutput;
            }
            else
            {
                // Coefficients are in plain powers of x, so the same formula serves linear and
                // quadratic segments.
                y = region.A2 * x * x + region.A1 * x + region.A0;
            }

            // Round up small numerical errors.
            if (y > MaxOutput && y - MaxOutput < 0.0001)
                y = MaxOutput;
            if (y < MinOutput && MinOutput - y < 0.0001)
                y = MinOutput;

            return y;
        }

        /// <summary>
        /// Get input value corresponding to output value and stored mapping characteristics.
        /// </summary>
        public double CheckAddin(double y)
        {
            // Range check output.
            PriroraAssert.Assert(MinOutput <= y);
            PriroraAssert.Assert(y <= MaxOutput);

            // Segments are found by output range, which relies on each segment's output span
            // matching its stored MinOutput and MaxOutput.
            var region = _parameters.FirstOrDefault(p => y >= p.MinOutput && y <= p.MaxOutput);
            double x;
            if (region == null)
            {
                PriroraAssert.Assert(false, "LinearAccelerator.GetInputValue: Error setting up mapping regions");
                x = MinInput;
            }
            else
            {
                // Linear or quadratic inverse.
                x = region.A2.Equals(0.0)
                    ? (y - region.A0) / region.A1
                    : (-region.A1 + Math.Sqrt(region.A1 * region.A1 - 4.0 * region.A2 * (region.A0 - y)))
                        / (2.0 * region.A2);
            }

            // Round up small numerical errors.
            if (x > MaxInput && x - MaxInput < 0.0001)
                x = MaxInput;
            if (x < MinInput && MinInput - x < 0.0001)
                x = MinInput;

            return x;
        }

        // Nested class to capture the independent and dependent variable domains of each segment of the mapping
        // along with the equation parameters that map them.
        // The polynomial coefficients A0, A1 and A2 are sufficient for mapping quadratics or linear mappings.
        private class BookmarkStack
        {
            public double MinOutput { get; set; }
            public double MaxOutput { get; set; }
            public double MinInput { get; set; }
            public double MaxInput { get; set; }
            public double A0 { get; set; }
            public double A1 { get; set; }
            public double A2 { get; set; }
        }
    }
}
