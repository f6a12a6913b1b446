/*
 * Maps an input range onto an output range with a straight middle region. When a mid output is
 * given for an end, a quadratic end region covers the outer quarter of the input range on that
 * side. Each quadratic is fitted to meet the middle line's value and slope at the shared boundary
 * and to reach the range's end output at its other edge. GetOutputValue evaluates the region
 * containing the input, and GetInputValue solves the equation of the region whose end outputs
 * contain the value.
 */
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
 
namespace PRIRORA.TalbeVik {

    class LinearAccelerator {

        /// <summary>
        /// One span of the mapping, giving output = A2·x² + A1·x + A0 on [MinInput, MaxInput].
        /// MinOutput and MaxOutput are its outputs at those two ends and are used to find the
        /// region when inverting.
        /// </summary>
        class Region
        {
            private double minOutput;

            public double MinOutput { get => minOutput; set => minOutput = value; }

            private double maxOutput;

            public double MaxOutput { get => maxOutput; set => maxOutput = value; }

            private double minInput;

            public double MinInput { get => minInput; set => minInput = value; }

            private double maxInput;

            public double MaxInput { get => maxInput; set => maxInput = value; }

            private double a0;

            public double A0 { get => a0; set => a0 = value; }

            private double a1;

            public double A1 { get => a1; set => a1 = value; }

            private double a2;

            public double A2 { get => a2; set => a2 = value; }
        }

        private double minInput;

        public double MinInput { get => minInput; private set => minInput = value; }

        private double maxInput;

        public double MaxInput { get => maxInput; private set => maxInput = value; }

        private double minOutput;

        public double MinOutput { get => minOutput; private set => minOutput = value; }

        private double maxOutput;

        public double MaxOutput { get => maxOutput; private set => maxOutput = value; }

        /// <summary>
        /// Share of the input range taken by each optional end region. The middle region's ends
        /// move inward by this amount only on a side that has a mid output.
        /// </summary>
        private const double EndZoneFraction = 0.25;

        readonly List<Region> regions;

        public LinearAccelerator(double minInput, double maxInput,
            double minOutput,
            double maxOutput, // Out Min
            double firstMidOutput = double.NaN, // Out at mid point of first region
            double secondMidOutput = double.NaN) // Out at mid point of second region
        {
            MinInput = minInput;
            MaxInput = maxInput;
            MinOutput = minOutput;
            MaxOutput = maxOutput;

            double deltaIn = MaxInput - MinInput;

            // A NaN argument means no end region on that side. With neither mid output, a single
            // line joins (MinInput, MinOutput) and (MaxInput, MaxOutput).
            bool manualMid = !double.IsNaN(firstMidOutput);
            bool manualStop = !double.IsNaN(secondMidOutput);

            double startX;
            double startY;
            double inOutSlope;

            if (manualMid)
            {
                startX = MinInput + deltaIn * EndZoneFraction;
                startY = firstMidOutput;
            }
            else
            {
                startX = MinInput;
                startY = MinOutput;
            }

            double stopX;
            double stopY;
            if (manualStop)
            {
                stopX = MaxInput - deltaIn * EndZoneFraction;
                stopY = secondMidOutput;
            }
            else
            {
                stopX = MaxInput;
                stopY = MaxOutput;
            }
            // Example: input 0 to 100, output 0 to 100 and firstMidOutput 40 give a middle line
            // from (25, 40) to (100, 100) with slope 0.8 and A0 20.
            inOutSlope = (stopY - startY) / (stopX - startX);

            this.regions = new List<Region>();
            // Regions are kept in input order. At a shared boundary both neighbours match and the
            // earlier one is used, which gives the same value because their ends meet.
            if (manualMid)
            {
                this.regions.Add(BuildStartRegion(MinInput, MinInput + deltaIn * EndZoneFraction, MinOutput, firstMidOutput, inOutSlope));
            }
            this.regions.Add(new Region
            {
                MinInput = startX,
                MaxInput = stopX,
                MinOutput = startY,
                MaxOutput = stopY,
                A0 = startY - inOutSlope * startX,
                A1 = inOutSlope,
                A2 = 0
            });
            if (manualStop)
            {
                this.regions.Add(BuildEndRegion(MaxInput - deltaIn * EndZoneFraction, MaxInput, secondMidOutput, MaxOutput, inOutSlope));
            }
        }


        /// <summary>
        /// Fits y = Y0 + m(x - s) + c(x - s)^2 with value startOutput and the middle slope at
        /// startInput, choosing c so the curve reaches stopOutput at stopInput. The next three
        /// lines expand this form into A2, A1 and A0.
        /// </summary>
        static Region BuildEndRegion(double startInput, double stopInput, double startOutput, double stopOutput, double slope)
        {
            double deltaT = stopInput - startInput;
            var deltaX = ((stopOutput - startOutput) / deltaT - slope) / deltaT;   // derived from quad functions of Region 3 & 2
            var a1 = slope - 2.0 * startInput * deltaX;                 // Derived from region 2 & continuity at boundary
            var a0 = startOutput - startInput * (a1 + startInput * deltaX); // Derived from region 3 and region 2 scale continuity at boundaries
            return new Region() { MinInput = startInput, MaxInput = stopInput, MinOutput = startOutput, MaxOutput = stopOutput,
                A0 = a0, A1 = a1, A2 = deltaX };
        }

        /// <summary>
        /// Fits the mirror case: value startOutput at startInput, and value stopOutput with the
        /// middle slope at stopInput. In the example, the region from 0 to 25 gets A2 -0.032, A1
        /// 2.4 and A0 0, which gives 40 with slope 0.8 at 25.
        /// </summary>
        static Region BuildStartRegion(double startInput, double stopInput, double startOutput, double stopOutput, double slope)
        {
            var deltaT = stopInput - startInput;
            double deltaYStraight = stopOutput - startOutput; // Derived from Y continuity boundary 
            double deltaXLeft = 2.0 * deltaYStraight / deltaT - slope;               // Derived from X continuity boundary
            double deltaXRight = (slope - deltaYStraight / deltaT) / deltaT;  // From Y & scale continuity at boundary
            double a1 = deltaXLeft - 2.0 * startInput * deltaXRight;              // From Y & scale continuity at boundary 
            double a0 = startOutput - startInput * (deltaXLeft - startInput * deltaXRight); // From Y and scale continuity at boundary
            return new Region() { MinInput = startInput, MaxInput = stopInput, MinOutput = startOutput, MaxOutput = stopOutput,
                A0 = a0, A1 = a1, A2 = deltaXRight};
        }

        public double GetOutputValue(double value)
        {
            PriroraAssert.Assert(MinInput <= value);
            PriroraAssert.Assert(value <= MaxInput);

            Region region = regions.FirstOrDefault(c => value >= c.MinInput && value <= c.MaxInput);

            double output;
            if (region == null)
            {
                output = MinOutput;
                PriroraAssert.Assert(false, "LinearAccelerator.GetOutputValue: Error setting up mapping regions");
            }
            else
            {
                output = region.A2 * value * value + region.A1 * value + region.A0;
            }

            // Make sure limits not exceeded due to rounding errors
            if (output > MaxOutput && (output - MaxOutput) < 0.0001)
                output = MaxOutput;

            // Overshoots of 0.0001 or more are left unchanged.
            if (output < MinOutput && (MinOutput - output) < 0.0001)
                output = MinOutput;

            return output;
        }

        public double GetInputValue(double value)
        {
            PriroraAssert.Assert(MinOutput <= value);
            PriroraAssert.Assert(value <= MaxOutput);

            Region region = regions.FirstOrDefault(c => value >= c.MinOutput && value <= c.MaxOutput);
            double input;
            if (region == null)
            {
                input = MinInput;
                PriroraAssert.Assert(false, "LinearAccelerator.GetInputValue: Error setting up mapping regions");
            }
            else
            {
                // A zero A2 marks a straight region, which is inverted directly and needs a
                // nonzero A1.
                if (region.A2.Equals(0))
                {
                    input = (value - region.A0) / region.A1;
                }
                else
                {
                    // Takes the plus root of the quadratic formula. In the example, output 40
                    // matches the start region first, giving a discriminant of 5.76 - 5.12 = 0.64
                    // and an input of (-2.4 + 0.8) / (-0.064) = 25.
                    input = (-region.A1 + Math.Sqrt(region.A1 * region.A1 - 4 * region.A2 * (region.A0 - value))) / (2 * region.A2);
                }
            }

            // Make sure limits not exceeded due to rounding errors
            if (input > MaxInput && (input - MaxInput) < 0.0001)
                input = MaxInput;

            if (input < MinInput && (MinInput - input) < 0.0001)
                input = MinInput;

            return input;
        }
    }
}
