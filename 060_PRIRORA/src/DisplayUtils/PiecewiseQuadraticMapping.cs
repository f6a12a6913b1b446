using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils
{
    // Monotonic piecewise mapping between an input range and an output range: a linear
    // middle piece, optionally joined at either end by a quadratic piece.
    internal class PiecewiseQuadraticMapping
    {
        /// <summary>
        /// Each curved end piece covers this fraction of the input range, and its output end is
        /// fixed by firstCurve or secondCurve.
        /// </summary>
        private const double PieceSize = 0.25; // Quarter of the input range
        private double _minInput;
        private double _maxInput;
        private double _minOutput;
        private double _maxOutput;
        private readonly List<Piece> _pieces;

        public PiecewiseQuadraticMapping(double minInput, double maxInput, double minOutput, double maxOutput, double firstCurve = double.NaN, double secondCurve = double.NaN)
        {
            MinInput = minInput;
            MaxInput = maxInput;
            MinOutput = minOutput;
            MaxOutput = maxOutput;

            var difference = MaxInput - MinInput;              // range of input values
            // NaN means no curved piece at that end; the linear piece then runs to that limit.
            var appendStart = !double.IsNaN(firstCurve);      // append a quadratic piece at the start
            var appendFinish = !double.IsNaN(secondCurve);    // the end as well
            double interpolatedMin, interpolatedMax, m, n;      // bounds of the linear piece
            if (appendStart)                                    // for each end, specify the point we are appending to
            {
                interpolatedMin = MinInput + difference * PieceSize;           // the end piece covers PieceSize of the input range,
                m = firstCurve;           // and meets the linear piece at this output
            }
            else                                                // unless no appending, then use the original 
            {
                interpolatedMin = MinInput;
                m = MinOutput;
            }

            if (appendFinish)                                   // for each end, specify the point we are appending to
            {
                interpolatedMax = MaxInput - difference * PieceSize;           // the end piece covers PieceSize of the input range,
                n = secondCurve;           // and meets the linear piece at this output
            }
            else                                                // unless no appending, then use the original
            {
                interpolatedMax = MaxInput;
                n = MaxOutput;
            }

            // Slope of the linear piece. Each curved piece is built to meet it with this same
            // slope, so the curve has no kink at the joins.
            var boundaryValue = (n - m) / (interpolatedMax - interpolatedMin);   // slope shared at the joins

            _pieces = new List<Piece>();

            // Pieces between the limits of the mapping
            if (appendStart)
            {
                // Example for input 0..1 and output 0..100 with firstCurve 40: the slope is 60 /
                // 0.75 = 80...
                _pieces.Add(CreateStartPiece(MinInput, MinInput + difference * PieceSize, MinOutput, firstCurve, boundaryValue));
            }

            // linear piece
            _pieces.Add(new Piece
            {
                MinInput = interpolatedMin,
                MaxInput = interpolatedMax,
                MinOutput = m,
                MaxOutput = n,
                A0 = m - boundaryValue * interpolatedMin,
                A1 = boundaryValue,
                A2 = 0
            });

            if (appendFinish)
            {
                _pieces.Add(CreateEndPiece(MaxInput - difference * PieceSize, MaxInput, secondCurve, MaxOutput, boundaryValue));
            }
        }

        public double MinInput                               // smallest input
        {
            get => _minInput;
            private set => _minInput = value;
        }

        public double MaxInput                               // largest input
        {
            get => _maxInput;
            private set => _maxInput = value;
        }

        public double MinOutput                              // smallest output
        {
            get => _minOutput;
            private set => _minOutput = value;
        }

        public double MaxOutput                              // largest output
        {
            get => _maxOutput;
            private set => _maxOutput = value;
        }

        private static Piece CreateEndPiece(double minInput, double maxInput, double minOutput, double maxOutput, double boundaryValue)
        {
            var rangeOutput = maxInput - minInput;            // length of the piece's input range
            // Chosen so the value is minOutput at minInput with slope boundaryValue there, and
            // maxOutput at maxInput. Monotonic only when the curve output stays within the range
            // for that slope.
            var a = ((maxOutput - minOutput) / rangeOutput - boundaryValue) / rangeOutput;     // quadratic scaling constant
            var b1 = boundaryValue - 2 * minInput * a;           // linear ratio constant
            var c = minOutput - minInput * (b1 + minInput * a);  // static offset

            return new Piece
            {
                MinInput = minInput,     // identify the portion of the domain that this piece is valid
                MaxInput = maxInput,
                MinOutput = minOutput,     // for this piece's domain, required result in y range
                MaxOutput = maxOutput,
                A0 = c                     // static offset
                ,
                A1 = b1 // linear ratio constant
                ,
                A2 = a  // quadratic scaling constant
            };
        }

        private static Piece CreateStartPiece(double minInput, double maxInput, double minOutput, double maxOutput, double boundaryValue)
        {
            var rangeOutput = maxInput - minInput;            // length of the piece's input range
            // The start piece reaches maxOutput with slope boundaryValue at maxInput.
            var a = 2 * (maxOutput - minOutput) / rangeOutput - boundaryValue; // slope at the start of the piece
            var b1 = (boundaryValue - (maxOutput - minOutput) / rangeOutput) / rangeOutput;      // quadratic scaling constant
            var a1 = a - 2 * minInput * b1;                          // linear ratio constant
            var c = minOutput - minInput * (a - minInput * b1);  // static offset

            return new Piece
            {
                MinInput = minInput,                      // identify the sub-domain that this piece is valid
                MaxInput = maxInput,
                MinOutput = minOutput,                      // for this piece's domain, required result in y range
                MaxOutput = maxOutput,
                A0 = c  // static offset
                ,
                A1 = a1 // linear ratio constant
                ,
                A2 = b1 // quadratic scaling constant
            };
        }

        // Find the output value for the specified input value
        public double InputToOutput(double input)
        {
            PriroraAssert.Assert(MinInput <= input);
            PriroraAssert.Assert(input <= MaxInput);
            // Pieces share their end points, so a boundary input takes the first matching piece in
            // list order. Both pieces give the same value there.
            var piece = _pieces.FirstOrDefault(p => input >= p.MinInput && input <= p.MaxInput);

            double output;
            if (piece == null)
            {
                PriroraAssert.Assert(false, "Error setting up mapping regions");
                output = MinOutput;
            }
            else
            {
                output = piece.A2 * input * input + piece.A1 * input + piece.A0;
            }

            // Bound the results
            if (output > MaxOutput && output - MaxOutput < 0.0001)
            {
                output = MaxOutput;
            }

            if (output < MinOutput && MinOutput - output < 0.0001)
            {
                output = MinOutput;
            }

            return output;
        }

        // Find the input value for the specified output value
        public double OutputToInput(double output)
        {
            PriroraAssert.Assert(MinOutput <= output);
            PriroraAssert.Assert(output <= MaxOutput);
            // Output ranges of the pieces must not overlap, which holds only while the mapping is
            // monotonic increasing.
            var piece = _pieces.FirstOrDefault(p => output >= p.MinOutput && output <= p.MaxOutput);

            double input;
            if (piece == null)
            {
                PriroraAssert.Assert(false, "Error setting up mapping regions");
                input = MinInput;
            }
            else
            {
                // A linear piece is solved directly. A quadratic piece takes the + root of the
                // quadratic formula, and a negative discriminant gives NaN.
                input = piece.A2.Equals(0.0) ? (output - piece.A0) / piece.A1 : (-piece.A1 + Math.Sqrt((piece.A1 * piece.A1) - (4 * piece.A2 * (piece.A0 - output)))) / (2 * piece.A2);
            }

            // Bound the results
            if (input > MaxInput && input - MaxInput < 0.0001)
            {
                input = MaxInput;
            }

            if (input < MinInput && MinInput - input < 0.0001)
            {
                input = MinInput;
            }

            return input;
        }

        private class Piece       // Interpolant Parameters
        {
            public double MinOutput { get; set; }        // smallest output limit for the piece
            public double MaxOutput { get; set; }        // largest output limit
            public double MinInput { get; set; }        // smallest input limit
            public double MaxInput { get; set; }        // largest input limit
            public double A0 { get; set; }        // constant coefficient
            public double A1 { get; set; }        // linear coefficient
            public double A2 { get; set; }        // quadratic coefficient
        }
    }
}
