/*
 * Maps an input range onto an output range with a linear middle and optional quadratic end
 * regions, and maps values back the other way. The constructor builds an ordered list of regions,
 * each holding coefficients of y = A2·x² + A1·x + A0 over its own input span. GetOutputValue
 * evaluates the first region whose input span holds the value, and GetInputValue solves the first
 * region whose end outputs bracket the value. Both snap results that overshoot a range end by less
 * than 0.0001.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    /// <summary>
    /// This class describes a matching formula between input-values and output values.
    /// Between the given input range and output range the mapping is linear.
    /// If a value is given for the start or the end, a quadratic region covering a quarter
    /// of the input range is placed at that end.
    /// </summary>
    internal class LinearAccelerator
    {
        #region Private Types

        /// <summary>
        /// One piece of the mapping: its polynomial coefficients, the input span it covers, and its
        /// outputs at the start and end of that span, which GetInputValue uses to choose a region
        /// by output.
        /// </summary>
        class MappingRegion
        {
            #region Public Properties

            public double MinOutput { get; set; }

            public double MaxOutput { get; set; }

            public double A0 { get; set; }

            public double A1 { get; set; }

            public double A2 { get; set; }

            public double MinInput { get; set; }

            public double MaxInput { get; set; }

            #endregion Public Properties
        }

        #endregion Private Types

        #region Private Fields

        /// <summary>
        /// Fraction of the whole input range given to each quadratic end region; with both ends
        /// set, the linear part covers the middle half.
        /// </summary>
        private const double parabolaPart = 0.25;

        /// <summary>
        /// Regions in input order: the optional start region, the linear region, then the optional
        /// end region; neighbouring regions share a boundary input.
        /// </summary>
        private readonly List<MappingRegion> _mapRegion;

        #endregion Private Fields

        #region Public Properties

        public double MinInput { get; private set; }

        public double MaxInput { get; private set; }

        public double MinOutput { get; private set; }

        public double MaxOutput { get; private set; }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// Builds a quadratic through (minInput, minOutput) and (maxInput, maxOutput) whose
        /// derivative at minInput equals slopeAtMinInput, so the end region continues the linear
        /// part without a kink.
        /// </summary>
        private static MappingRegion CreateRegionWithStartSlope(double minInput, double maxInput, double minOutput, double maxOutput, double slopeAtMinInput)
        {
            // Calculate B, C for a quadratic function passing though startx,starty with 1st derivative at startx endx, endy and 1st derivative at endx
            // (endx-startx)^2 * C + (endx-startx) * B = (endy-starty)/(endx-startx)-startyprime
            // 2*(endx-startx) * C + B = startyprime
            double deltaX = maxInput - minInput;
            double C = ((maxOutput - minOutput) / deltaX - slopeAtMinInput) / (deltaX);
            double B = slopeAtMinInput - 2 * minInput * C;
            double A = minOutput - (minInput * (B + minInput * C));

            return new MappingRegion{
                MinInput = minInput,
                MaxInput = maxInput,
                MinOutput = minOutput,
                MaxOutput = maxOutput,
                A0 = A,
                A1 = B,
                A2 = C
            };
        }

        /// <summary>
        /// Builds a quadratic through both end points whose derivative at maxInput equals
        /// slopeAtMaxInput. For input 0..25, outputs 0..40 and slope 0.8: B = 3.2 − 0.8 = 2.4 and C
        /// = (0.8 − 1.6)/25 = −0.032, giving y = 2.4x − 0.032x², which is 40 at x = 25 with slope
        /// 0.8 there.
        /// </summary>
        private static MappingRegion CreateRegionWithEndSlope(double minInput, double maxInput, double minOutput, double maxOutput, double slopeAtMaxInput)
        {
            // Calculate B, C for a quadratic function passing though startx,starty with 1st derivative at startx endx, endy and 1st derivative at endx
            // (endx-startx)^2 * C + (endx-startx) * B = endy-starty
            // 2*(endx-startx) * C + B = endyprime
            double deltaX = maxInput - minInput;
            double deltaY = maxOutput - minOutput;
            double B = (2 * deltaY) / deltaX - slopeAtMaxInput;
            double C = (slopeAtMaxInput - (deltaY / deltaX)) / deltaX;
            // A and D expand minOutput + B·(x − minInput) + C·(x − minInput)² into powers of x: A
            // is the x coefficient and D the constant.
            double A = B - 2 * minInput * C;
            double D = minOutput - (minInput * (B - minInput * C));

            return new MappingRegion{
                MinInput = minInput,
                MaxInput = maxInput,
                MinOutput = minOutput,
                MaxOutput = maxOutput,
                A0 = D,
                A1 = A,
                A2 = C
            };
        }

        #endregion Private Methods

        /// <summary>
        /// A NaN bound value leaves that end linear. A non-NaN slopeAtMinInput or slopeAtMaxInput
        /// becomes the output at the inner edge of the quadratic region, a quarter of the input
        /// range in from that end, and the linear part runs between these edge points.
        /// </summary>
        public LinearAccelerator(double minInput, double maxInput, double minOutput, double maxOutput, double slopeAtMinInput = double.NaN, double slopeAtMaxInput = double.NaN)
        {
            MinInput = minInput;
            MaxInput = maxInput;
            MinOutput = minOutput;
            MaxOutput = maxOutput;

            double deltaInput = MaxInput - MinInput;
            bool fixedStart = !double.IsNaN(slopeAtMinInput);
            bool fixedEnd = !double.IsNaN(slopeAtMaxInput);

            double parabolaStartInput;
            double parabolaStartOutput;
            if (fixedStart)
            {
                parabolaStartInput = MinInput + deltaInput * parabolaPart;
                parabolaStartOutput = slopeAtMinInput;
            }
            else
            {
                parabolaStartInput = MinInput;
                parabolaStartOutput = MinOutput;
            }
            double parabolaEndInput;
            double parabolaEndOutput;
            if (fixedEnd)
            {
                parabolaEndInput = MaxInput - deltaInput * parabolaPart;
                parabolaEndOutput = slopeAtMaxInput;
            }
            else
            {
                parabolaEndInput = MaxInput;
                parabolaEndOutput = MaxOutput;
            }
            // The parabola slope
            double parabolaSlope = (parabolaEndOutput - parabolaStartOutput) / (parabolaEndInput - parabolaStartInput);

            _mapRegion = new List<MappingRegion>();

            if (fixedStart)
            {
                _mapRegion.Add(CreateRegionWithEndSlope(MinInput, MinInput + deltaInput * parabolaPart, MinOutput, slopeAtMinInput, parabolaSlope));
            }

            _mapRegion.Add(new MappingRegion {
                MinInput = parabolaStartInput,
                MaxInput = parabolaEndInput,
                MinOutput = parabolaStartOutput,
                MaxOutput = parabolaEndOutput,
                A0 = parabolaStartOutput - parabolaSlope * parabolaStartInput,
                A1 = parabolaSlope,
                A2 = 0,
            });

            if (fixedEnd)
            {
                _mapRegion.Add(CreateRegionWithStartSlope(MaxInput - deltaInput * parabolaPart, MaxInput, slopeAtMaxInput, MaxOutput, parabolaSlope));
            }
        }

        /// <summary>
        /// Finds the first region containing the input and evaluates it. At a shared boundary the
        /// earlier region wins, and both regions give the same value there. If no region matches,
        /// the result falls back to MinOutput.
        /// </summary>
        public double GetOutputValue(double inputValue)
        {
            PriroraAssert.Assert(MinInput <= inputValue);
            PriroraAssert.Assert(inputValue <= MaxInput);

            var region = _mapRegion.FirstOrDefault(reg => inputValue >= reg.MinInput && inputValue <= reg.MaxInput);
            double output;
            if (region == null) {
                PriroraAssert.Assert(false, "LinearAccelerator.GetOutputValue: Error setting up mapping regions");
                output = MinOutput;
            } else {
                output = region.A2 * inputValue * inputValue + region.A1 * inputValue + region.A0;
            }

            // Range Limit the result 
            if (output > MaxOutput && output - MaxOutput < 0.0001)
                output = MaxOutput;
            // Only overshoots smaller than 0.0001 are pulled onto the range end; larger ones are
            // returned unchanged.
            if (output < MinOutput && MinOutput - output < 0.0001)
                output = MinOutput;

            return output;
        }

        /// <summary>
        /// Finds the first region whose end outputs bracket the value and solves its polynomial for
        /// x, taking the +√ root in the quadratic case. For y = 2.4x − 0.032x² and output 40, the
        /// discriminant is 5.76 − 5.12 = 0.64, so x = (−2.4 + 0.8)/(−0.064) = 25.
        /// </summary>
        public double GetInputValue(double outputValue)
        {
            PriroraAssert.Assert(MinOutput <= outputValue);
            PriroraAssert.Assert(outputValue <= MaxOutput);
            
            var region = _mapRegion.FirstOrDefault(reg => outputValue >=reg.MinOutput && outputValue <= reg.MaxOutput);
            double output;
            if (region == null) {
                PriroraAssert.Assert(false, "LinearAccelerator.GetInputValue: Error setting up mapping regions");
                output = MinInput;
            } else {
                // An A2 of exactly zero marks the linear region, where the quadratic formula would
                // divide by zero.
                if (region.A2.Equals(0))
                    output = (outputValue - region.A0) / region.A1;  // Handle the special case of linear mapping
                else
                    output = (-region.A1 + System.Math.Sqrt(region.A1 * region.A1 - 4 * region.A2 * (region.A0 - outputValue))) / (2 * region.A2);  // Normal case
            }

            // Range Limit the result 
            if (output > MaxInput && output - MaxInput < 0.0001)
                output = MaxInput;
            if (output < MinInput && MinInput - output < 0.0001)
                output = MinInput;

            return output;
        }
    }
}
