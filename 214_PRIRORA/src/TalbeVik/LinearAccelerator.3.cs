namespace PRIRORA.TalbeVik
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.UtilsLib;

    /// <summary>
    ///     Piecewise quadratic of order specified for mapping a curve in the X-Y plane.
    /// The range of the line in X1, X2 is defined as well as the function values Y1 and Y2.  This allows the
    /// curve provided to be with in a boundary of an X1 and X2 and corresponding values of Y1, and Y2.  Note
    /// that this is a piecewise equation if over two regions, unless you create the LinearAccelerator with
    /// only a middle region instance.
    /// </summary>
    internal class LinearAccelerator
    {
        #region Constructors

        /// <summary>Initializes a new instance of the <see cref = "LinearAccelerator" /> class.</summary>
        public LinearAccelerator(double minInput, double maxInput, double minOutput, double maxOutput, double lowerPieceOutput = double.NaN, double upperPieceOutput = double.NaN)
        {
            // The input range is divided into quarters by PieceScale. With input 0..100 and both
            // pieces given, the lower curve covers 0..25, the straight middle 25..75, and the
            // upper curve 75..100.
            MinInput = minInput;
            MaxInput = maxInput;
            MinOutput = minOutput;
            MaxOutput = maxOutput;

            var inputRange = MaxInput - MinInput;
            var hasLowerPiece = !double.IsNaN(lowerPieceOutput);
            var hasUpperPiece = !double.IsNaN(upperPieceOutput);
            var pieceMinInput = hasLowerPiece ? MinInput + inputRange * PieceScale : MinInput;
            var pieceMinOutput = hasLowerPiece ? lowerPieceOutput : MinOutput;
            var pieceMaxInput = hasUpperPiece ? MaxInput - inputRange * PieceScale : MaxInput;
            var pieceMaxOutput = hasUpperPiece ? upperPieceOutput : MaxOutput;
            // This is the slope of the middle line. Both curves are built to have this slope where
            // they meet it, so the joins have no kink. For input 0..100, output 0..100, with lower
            // 20 and upper 80, the slope is (80-20)/50 = 1.2.
            var middleA1 = (pieceMaxOutput - pieceMinOutput) / (pieceMaxInput - pieceMinInput);
            _table = new List<MappingRegion>();

            if (hasLowerPiece)
            {
                _table.Add(CreateLowerRegion(MinInput, MinInput + inputRange * PieceScale, MinOutput, lowerPieceOutput, middleA1));
            }

            // Without the optional pieces, this is the only region: a straight line from
            // (MinInput, MinOutput) to (MaxInput, MaxOutput), with A2 = 0.
            _table.Add(new MappingRegion
            {
                MinInput = pieceMinInput,
                MaxInput = pieceMaxInput,
                MinOutput = pieceMinOutput,
                MaxOutput = pieceMaxOutput,
                A0 = pieceMinOutput - middleA1 * pieceMinInput,
                A1 = middleA1,
                A2 = 0
            });

            if (hasUpperPiece)
            {
                _table.Add(CreateUpperRegion(MaxInput - (inputRange * PieceScale), MaxInput, upperPieceOutput, MaxOutput, middleA1));
            }
        }

        #endregion Constructors

        #region Properties

        /// <summary>Gets the min I</summary>
        public double MinInput
        {
            get;
            private set;
        }

        /// <summary>Gets the max I</summary>
        public double MaxInput
        {
            get;
            private set;
        }

        /// <summary>Gets the min O</summary>
        public double MinOutput
        {
            get;
            private set;
        }

        /// <summary>Gets the max O</summary>
        public double MaxOutput
        {
            get;
            private set;
        }

        #endregion Properties

        #region Fields

        /// <summary>
        /// The fraction of the input range given to each end piece. It must stay below 0.5, or the
        /// pieces overlap the middle.
        /// </summary>
        private const double PieceScale = 0.25;

        private readonly List<MappingRegion> _table;

        #endregion Fields

        #region Operations

        #region Private methods

        private static MappingRegion CreateUpperRegion(double inputMin, double inputMax, double outputMin, double outputMax, double firstDeriv)
        {
            //Y = AX2 + BX + C
            var width = inputMax - inputMin;
            // Starts with slope firstDeriv at inputMin, matching the middle line, and reaches
            // outputMax at inputMax. This is y = outputMin + d(x-x0) + a2(x-x0)^2, expanded into
            // A0 + A1x + A2x^2.
            var a2 = ((outputMax - outputMin) / width - firstDeriv) / width;
            var a1 = firstDeriv - (2 * inputMin * a2);
            var a0 = outputMin - (inputMin * (a1 + (inputMin * a2)));

            return new MappingRegion
            {
                MinInput = inputMin,
                MaxInput = inputMax,
                MinOutput = outputMin,
                MaxOutput = outputMax,
                A0 = a0,
                A1 = a1,
                A2 = a2
            };
        }

        private static MappingRegion CreateLowerRegion(double inputMin, double inputMax, double outputMin, double outputMax, double firstDeriv)
        {
            //Y = AX2 + BX + C
            // Given the x min/max and y min/max of the segment
            // derive constants A, B, C
            var width = inputMax - inputMin;
            var height = outputMax - outputMin;
            // Chosen so the curve passes through both end points and has slope firstDeriv at
            // inputMax. In the 20/80 example, w=25 and h=20, so startSlope = 1.6-1.2 = 0.4 and a2
            // = (1.2-0.8)/25 = 0.016, giving 0.4*25 + 0.016*625 = 20 at x=25.
            var startSlope = ((2 * height) / width) - firstDeriv;
            var a2 = ((firstDeriv - (height / width)) / width);
            var a1 = startSlope - (2 * inputMin * a2);
            var a0 = outputMin - (inputMin * (startSlope - (inputMin * a2)));

            return new MappingRegion
            {
                MinInput = inputMin,
                MaxInput = inputMax,
                MinOutput = outputMin,
                MaxOutput = outputMax,
                A0 = a0,
                A1 = a1,
                A2 = a2
            };
        }

        #endregion Private methods

        /// <summary>Convert an input value to a processed output value</summary>
        /// <param name="input">input value</param>
        /// <returns>processed value</returns>
        public double GetOutputValue(double input)
        {
            // Make sure our input is in the input range
            PriroraAssert.Assert((MinInput <= input));
            PriroraAssert.Assert((input <= MaxInput));

            // Calculate our output
            var a = _table.FirstOrDefault(region => region.MinInput <= input
                                                        && input <= region.MaxInput);

            var result = 0.0;
            if (a == null)
            {
                PriroraAssert.Assert(false, "LinearAccelerator.GetOutputValue: Error setting up mapping regions");
                // If no region covers the input, for example when the input is outside the range
                // and asserts do not stop execution, the result falls back to MinOutput.
                result = MinOutput;
            }
            else
            {
                result = a.A2 * input * input + a.A1 * input + a.A0;
            }

            //Check to make sure our output is within at most 0.0001 of the min and max outputs.  None of our equations
            //should stray much outside the min/max.

            if (result > MaxOutput && result - MaxOutput < 0.0001)
            {
                result = MaxOutput;
            }
            if (result < MinOutput && MinOutput - result < 0.0001)
            {
                result = MinOutput;
            }

            return result;
        }

        /// <summary>Convert an output value back to the original input value</summary>
        /// <param name="output">value to convert</param>
        /// <returns>original input value</returns>
        public double GetInputValue(double output)
        {
            // Make sure our input is in the output range
            PriroraAssert.Assert((MinOutput <= output));
            PriroraAssert.Assert((output <= MaxOutput));

            // Calculate our output
            var a = _table.FirstOrDefault(region => region.MinOutput <= output && output <= region.MaxOutput);

            double result;
            if (a == null)
            {
                PriroraAssert.Assert(false, "LinearAccelerator.GetInputValue: Error setting up mapping regions");
                result = MinInput;
            }
            else
            {
                // A2 of exactly 0 marks a straight region and is solved directly. Otherwise the
                // quadratic formula is used, taking the + root.
                result = a.A2.Equals(0d) ? (output - a.A0) / a.A1 :
                         ((-a.A1 + Math.Sqrt(a.A1 * a.A1 - 4 * a.A2 * (a.A0 - output))) / (2 * a.A2));
            }

            //Check to make sure our output is within at least 0.0001 of the min and max outputs.  None of our equations
            //should stray much outside the min/max.
            if (result > MaxInput && result - MaxInput < 0.0001)
            {
                result = MaxInput;
            }
            if (result < MinInput && MinInput - result < 0.0001)
            {
                result = MinInput;
            }

            return result;
        }

        #endregion Operations

        /// <summary>
        /// One segment of the mapping: output = A2*x^2 + A1*x + A0 over [MinInput, MaxInput].
        /// </summary>
        private class MappingRegion
        {
            #region Fields
            private double _minOutput;

            private double _maxOutput;

            private double _minInput;

            private double _maxInput;

            private double _a0;

            private double _a1;

            private double _a2; 
            #endregion Fields

            #region Properties
            public double MinOutput
            {
                get
                {
                    return _minOutput;
                }
                set
                {
                    _minOutput = value;
                }
            }

            public double MaxOutput
            {
                get
                {
                    return _maxOutput;
                }
                set
                {
                    _maxOutput = value;
                }
            }

            public double MinInput
            {
                get
                {
                    return _minInput;
                }
                set
                {
                    _minInput = value;
                }
            }

            public double MaxInput
            {
                get
                {
                    return _maxInput;
                }
                set
                {
                    _maxInput = value;
                }
            }

            public double A0
            {
                get
                {
                    return _a0;
                }
                set
                {
                    _a0 = value;
                }
            }

            public double A1
            {
                get
                {
                    return _a1;
                }
                set
                {
                    _a1 = value;
                }
            }

            public double A2
            {
                get
                {
                    return _a2;
                }
                set
                {
                    _a2 = value;
                }
            } 

            #endregion Properties
        }
    }
}
