/*
 * Maps an input range onto an output range through up to three pieces, and inverts that map. The
 * pieces are a straight middle segment plus optional quadratic end segments, each end covering a
 * quarter of the input span. The constructor builds the ordered region list once from the bounds
 * and the optional linear-end outputs. GetOutputValue evaluates A2·x² + A1·x + A0 for the first
 * region containing the input, and GetInputValue picks the region by output and solves that
 * polynomial for x. Each end curve meets the middle line with the same value and slope, so the
 * joins have no kink.
 */
namespace PRIRORA.TalbeVik
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.UtilsLib;

    internal class LinearAccelerator
    {
        #region Constants
        /// <summary>
        /// Share of the input span given to each end region; with inputs 0..100 the lower curve
        /// covers 0..25 and the upper curve 75..100.
        /// </summary>
        private const double EndRegionFraction = 0.25;
        #endregion

        #region Fields
        private readonly List<MappingRegion> regions;
        private double minInput;
        private double maxInput;
        private double minOutput;
        private double maxOutput;

        /// <summary>
        /// minLinearOutput and maxLinearOutput are the outputs where the middle line starts and
        /// ends. NaN, the default, leaves that end without a curve, so the line runs straight to
        /// the MinInput/MinOutput or MaxInput/MaxOutput corner.
        /// </summary>
        public LinearAccelerator(
            double minInput,
            double maxInput,
            double minOutput,
            double maxOutput,
            double minLinearOutput = double.NaN,
            double maxLinearOutput = double.NaN)
        {
            this.MinInput = minInput;
            this.MaxInput = maxInput;
            this.MinOutput = minOutput;
            this.MaxOutput = maxOutput;

            var fullInputSpan = this.MaxInput - this.MinInput;

            var isMinHandler = !double.IsNaN(minLinearOutput);
            var isMaxHandler = !double.IsNaN(maxLinearOutput);

            double linearMin;
            double linearMax;

            double linearMapMin;
            double linearMapMax;

            if (isMinHandler)
            {
                linearMin = (this.MinInput) + (fullInputSpan * EndRegionFraction);
                linearMapMin = minLinearOutput;
            }
            else
            {
                linearMin = this.MinInput;
                linearMapMin = this.MinOutput;
            }

            if (isMaxHandler)
            {
                linearMax = (this.MaxInput) - (fullInputSpan * EndRegionFraction);
                linearMapMax = maxLinearOutput;
            }
            else
            {
                linearMax = this.MaxInput;
                linearMapMax = this.MaxOutput;
            }

            // Worked example: inputs 0..100, outputs 0..100 and linear ends 20 and 80 give a line
            // from (25, 20) to (75, 80). Its slope is 60 / 50 = 1.2 and A0 = 20 - 1.2·25 = -10, so
            // input 50 maps to 50.
            var linearSlope = (linearMapMax - linearMapMin) / (linearMax - linearMin);
            this.regions = new List<MappingRegion>();
            // Regions are added in input order: lower, middle, upper. Neighbours share an endpoint
            // and both lookups take the first match, so input 25 uses the lower curve, which gives
            // the same value as the line there.
            if (isMinHandler)
            {
                this.regions.Add(
                    CreateLowerRegion(this.MinInput, this.MinInput + (fullInputSpan * EndRegionFraction),
                    this.MinOutput, minLinearOutput, linearSlope));
            }
            this.regions.Add(
                new MappingRegion
                {
                    MinInput = linearMin,
                    MaxInput = linearMax,
                    MinOutput = linearMapMin,
                    MaxOutput = linearMapMax,
                    A0 = linearMapMin - (linearSlope * linearMin),
                    A1 = linearSlope,
                    A2 = 0.0
                });
            if (isMaxHandler)
            {
                this.regions.Add(
                    CreateUpperRegion(this.MaxInput - (fullInputSpan * EndRegionFraction), this.MaxInput,
                    maxLinearOutput, this.MaxOutput, linearSlope));
            }
        }
        #endregion

        #region Properties
        public double MinInput
        {
            get => this.minInput;

            private set => this.minInput = value;
        }

        public double MaxInput
        {
            get => this.maxInput;

            private set => this.maxInput = value;
        }

        public double MinOutput
        {
            get => this.minOutput;

            private set => this.minOutput = value;
        }

        public double MaxOutput
        {
            get => this.maxOutput;

            private set => this.maxOutput = value;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Builds y = y0 + s·u + c·u², with u = x - regionMinInput and c = (Δy/Δx - s)/Δx, and
        /// expands it into coefficients of x. The slope at the left join equals the line's. In the
        /// example, y0 = 80, s = 1.2 and c = (0.8 - 1.2)/25 = -0.016, so x = 100 gives 80 + 30 - 10
        /// = 100, with slope 0.4 there.
        /// </summary>
        private static MappingRegion CreateUpperRegion(double regionMinInput, double regionMaxInput, double regionMinOutput, double regionMaxOutput, double slope)
        {
            double lemma1 = (regionMaxInput) - (regionMinInput);
            double lemma2 = (((regionMaxOutput) - (regionMinOutput)) / (lemma1)) - (slope);
            double lemma3 = lemma2 / lemma1;
            double linearIntercept = (slope) - ((2 * regionMinInput) * (lemma3));
            double offset = (regionMinOutput) - ((regionMinInput) * (linearIntercept + ((regionMinInput) * (lemma3))));
            return new MappingRegion
            {
                MinInput = (regionMinInput),
                MaxInput = (regionMaxInput),
                MinOutput = regionMinOutput,
                MaxOutput = (regionMaxOutput),
                A0 = offset,
                A1 = linearIntercept,
                A2 = (lemma3)
            };
        }

        /// <summary>
        /// Builds y = y0 + b·u + c·u², with b = 2·Δy/Δx - s and c = (s - Δy/Δx)/Δx. The curve
        /// starts at regionMinOutput and reaches regionMaxOutput with slope s. In the example, b =
        /// 1.6 - 1.2 = 0.4 and c = (1.2 - 0.8)/25 = 0.016, so x = 25 gives 10 + 10 = 20.
        /// </summary>
        private static MappingRegion CreateLowerRegion(double regionMinInput, double regionMaxInput, double regionMinOutput, double regionMaxOutput, double slope)
        {
            double handler = regionMaxInput - regionMinInput;
            double lemma1 = regionMaxOutput - regionMinOutput;
            double lemma2 = (2 * lemma1 / handler) - slope;
            double lemma3 = (slope - (lemma1 / handler)) / handler;
            double linearIntercept = lemma2 - ((2 * regionMinInput) * (lemma3));
            double offset = regionMinOutput - ((regionMinInput) * (lemma2 - (regionMinInput * lemma3)));
            return new MappingRegion
            {
                MinInput = (regionMinInput),
                MaxInput = (regionMaxInput),
                MinOutput = regionMinOutput,
                MaxOutput = (regionMaxOutput),
                A0 = offset,
                A1 = linearIntercept,
                A2 = (lemma3)
            };
        }

        public double GetOutputValue(double input)
        {
            PriroraAssert.Assert(this.MinInput <= input);
            PriroraAssert.Assert(input <= this.MaxInput);

            var map = this.regions.FirstOrDefault(row => (input >= row.MinInput) && (input <= row.MaxInput));

            double hessian;

            // If no region holds the input, the result falls back to MinOutput once the assert has
            // run.
            if (map == null)
            {
                PriroraAssert.Assert(false, "LinearAccelerator.GetOutputValue: Error setting up mapping regions");
                hessian = this.MinOutput;
            }
            else
            {
                hessian = (map.A2 * input * input) + (map.A1 * input) + map.A0;
            }
            //clamp
            if (hessian > this.MaxOutput && (hessian - this.MaxOutput) < 0.0001) hessian = this.MaxOutput;
            // With the line above, a result within 0.0001 beyond either bound is snapped onto it;
            // larger overshoots are returned unchanged.
            if (hessian < this.MinOutput && (this.MinOutput - hessian) < 0.0001) hessian = this.MinOutput;

            return hessian;
        }

        public double GetInputValue(double output)
        {
            PriroraAssert.Assert(this.MinOutput <= output);
            PriroraAssert.Assert(output <= this.MaxOutput);

            var map = this.regions.FirstOrDefault(row => (output >= row.MinOutput) && (output <= row.MaxOutput));

            double hessian;

            if (map == null)
            {
                PriroraAssert.Assert(false, "LinearAccelerator.GetInputValue: Error setting up mapping regions");
                hessian = this.MinInput;
            }
            else
            {
                // The middle region has A2 set to exactly 0.0, so it is inverted as a line; curved
                // regions use the quadratic formula.
                if (map.A2 == 0)
                {
                    hessian = (output - map.A0) / map.A1;
                }
                else
                {
                    // Takes the '+' root of A2·x² + A1·x + (A0 - output) = 0. In the example,
                    // output 10 in the lower region (A2 = 0.016, A1 = 0.4, A0 = 0) gives (-0.4 +
                    // √0.8)/0.032 ≈ 15.45. Output 90 in the upper region (A2 = -0.016, A1 = 3.6,
                    // A0 = -100) gives ≈ 84.55.
                    hessian = (-map.A1 + Math.Sqrt((map.A1 * map.A1) - (4 * map.A2 * (map.A0 - output)))) / (2 * map.A2);
                }
            }
            //clamp
            if (hessian > this.MaxInput && (hessian - this.MaxInput) < 0.0001) hessian = this.MaxInput;
            if (hessian < this.MinInput && (this.MinInput - hessian) < 0.0001) hessian = this.MinInput;

            return hessian;
        }

        /// <summary>
        /// One piece of the map: its input and output bounds, used only for lookup, and the
        /// coefficients of y = A2·x² + A1·x + A0 in absolute x, not relative to MinInput.
        /// </summary>
        private class MappingRegion
        {
            #region Fields
            private double minOutput;
            private double maxOutput;
            private double minInput;
            private double maxInput;
            private double a0;
            private double a1;
            private double a2;
            #endregion

            #region Properties
            public double MinOutput
            {
                get => this.minOutput;
                set => this.minOutput = value;
            }

            public double MaxOutput
            {
                get => this.maxOutput;
                set => this.maxOutput = value;
            }

            public double MinInput
            {
                get => this.minInput;
                set => this.minInput = value;
            }

            public double MaxInput
            {
                get => this.maxInput;
                set => this.maxInput = value;
            }

            public double A0
            {
                get => this.a0;
                set => this.a0 = value;
            }

            public double A1
            {
                get => this.a1;
                set => this.a1 = value;
            }

            public double A2
            {
                get => this.a2;
                set => this.a2 = value;
            }
            #endregion
        }
        #endregion
    }
}
