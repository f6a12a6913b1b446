/*
 * Maps a value from an input range to an output range through up to three contiguous pieces: an
 * optional quadratic over the first quarter of the input range, a straight middle piece, and an
 * optional quadratic over the last quarter. The constructor builds the pieces once so neighbours
 * meet at equal value and slope. GetOutputValue evaluates the piece holding an input, and
 * GetInputValue inverts it by solving the same polynomial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik
{
    class LinearAccelerator
    {
        /// <summary>
        /// One piece of the mapping, covering inputs MinInput..MaxInput and outputs
        /// MinOutput..MaxOutput, evaluated as A2*x*x + A1*x + A0; A2 is zero for the straight
        /// middle piece.
        /// </summary>
        class Region
        {
            double minOutput,
                maxOutput,
           minInput,
           maxInput,
          a0,
         a1,
        a2;

            // ---------------------------
            // Double access property for MinOutput
            public double MinOutput
            {
                get  {  return minOutput; }
                set {minOutput = value  ;}
            }
            // Double access property for MaxOutput
            public double MaxOutput
            {
                get  {  return maxOutput; }
                set { maxOutput = value; }
            }
            // Double access property for MinInput
            public double MinInput
            {
                get { return minInput; }
                set { minInput = value; }
            }
            // Double access property for MaxInput
            public double MaxInput
            {
                get { return maxInput; }
                set { maxInput = value; }
            }
            // Double access property for A0
            public double A0
            {
                get { return a0; }
                set { a0 = value; }
            }
            // Double access property for A1
            public double A1
            {
                get { return a1; }
                set { a1 = value; }
            }
            // Double access property for A2
            public double A2
            {
                get { return a2; }
                set { a2 = value; }
            }
        } // Private class
        // Width of each end interval as a fraction of the full input range
        const double EndIntervalFraction = 0.25;

        double
            minInput,
            maxInput,
           minOutput,
          maxOutput;

        /// <summary>
        /// Pieces in input order (first, middle, final); neighbours share boundary inputs and
        /// outputs, so a lookup at a joint matches the earlier piece.
        /// </summary>
        readonly List<Region>
         regions;

        /// <summary>
        /// NaN for firstIntervalOutput or finalIntervalOutput leaves that end piece out and
        /// stretches the middle piece to that range end; a number sets the output at the inner edge
        /// of that end piece.
        /// </summary>
        public LinearAccelerator(double minInput, double maxInput, double minOutput,
           double maxOutput, double firstIntervalOutput = double.NaN, double finalIntervalOutput = double.NaN)
        {
            MinInput = minInput;
            MaxInput = maxInput;
            MinOutput = minOutput;
            MaxOutput = maxOutput;

            double inputRange = MaxInput - MinInput;
            bool useFirstInterval = !double.IsNaN(firstIntervalOutput);
            bool useFinalInterval = !double.IsNaN(finalIntervalOutput);
            double midMinInput;
            double midMinOutput;
            if (useFirstInterval)
            {
                // For inputs 0..100, outputs 0..100 and firstIntervalOutput 20, the middle piece
                // starts at input 25 with output 20.
                midMinInput = MinInput + inputRange * EndIntervalFraction;
                midMinOutput = firstIntervalOutput;
            }
            else
            {
                midMinInput = MinInput;
                midMinOutput = MinOutput;
            }

            double midMaxInput;
            double midMaxOutput;
            if (useFinalInterval)
            {
                midMaxInput = MaxInput - inputRange * EndIntervalFraction;
                midMaxOutput = finalIntervalOutput;
            }
            else
            {
                midMaxInput = MaxInput;
                midMaxOutput = MaxOutput;
            }

            // Both end pieces are built to have this slope at their joint; with the example above
            // and finalIntervalOutput 80 it is (80 - 20) / (75 - 25) = 1.2.
            double midSlope = (midMaxOutput - midMinOutput) / (midMaxInput - midMinInput);

            regions = new List<Region>();

            if (useFirstInterval)
            {
                regions.Add(CreateFirstRegion(MinInput,
                            MinInput + inputRange * EndIntervalFraction, MinOutput, firstIntervalOutput, midSlope));
            }

            var thisInterval = new Region();
            thisInterval.MinInput = midMinInput;
            thisInterval.MaxInput = midMaxInput;
            thisInterval.MinOutput = midMinOutput;
            thisInterval.MaxOutput = midMaxOutput;
            // Intercept puts the line through (midMinInput, midMinOutput): 20 - 1.2 * 25 = -10,
            // giving 80 at input 75.
            thisInterval.A0 = midMinOutput - midSlope * midMinInput;
            thisInterval.A1 = midSlope;
            thisInterval.A2 = 0;

            regions.Add(thisInterval);


            if (useFinalInterval)
            {
                regions.Add(CreateFinalRegion(MaxInput - inputRange * EndIntervalFraction,
                                       MaxInput, finalIntervalOutput, MaxOutput, midSlope));
            }
        }
        public double MinInput
        {
            get { return minInput; }
            private set { minInput = value; }
        }
        public double MaxInput
        {
            get { return maxInput; }
            private set { maxInput = value; }
        }
        public double MinOutput
        {
            get { return minOutput; }
            private set { minOutput = value; }
        }
        public double MaxOutput
        {
            get { return maxOutput; }
            private set { maxOutput = value; }
        }
        /// <summary>
        /// Builds a quadratic equal to minOutput with slope midSlope at minInput and reaching
        /// maxOutput at maxInput; for inputs 75..100 and outputs 80..100 the average slope is 0.8,
        /// the quadratic term (0.8 - 1.2) / 25 = -0.016, and the end slope 1.2 - 2 * 0.016 * 25 =
        /// 0.4.
        /// </summary>
        private static Region CreateFinalRegion(
            double minInput, double maxInput,
                double minOutput, double maxOutput, double midSlope)
        {
            double inputInterval = maxInput - minInput;
            double averageSlope = (maxOutput - minOutput) / inputInterval;
            double quadratic = (averageSlope - midSlope) / inputInterval;
            // linear and constant expand minOutput + midSlope*(x - minInput) + quadratic*(x -
            // minInput)^2 into powers of x.
            double linear = midSlope - 2 * minInput * quadratic;
            double constant = minOutput - minInput * (linear + minInput * quadratic);

            var returnVal = new Region();
            returnVal.MinInput = minInput;
            returnVal.MaxInput = maxInput;
            returnVal.MinOutput = minOutput;
            returnVal.MaxOutput = maxOutput;
            returnVal.A0 = constant;
            returnVal.A1 = linear;
            returnVal.A2 = quadratic;
            return returnVal;
        }
        /// <summary>
        /// The quadratic equals minOutput at minInput and maxOutput at maxInput with slope midSlope
        /// at maxInput, so it starts at twice the average slope minus midSlope; for inputs 0..25
        /// and outputs 0..20 that is 0.4, with quadratic term 0.016, giving 0.4 * 25 + 0.016 * 625
        /// = 20.
        /// </summary>
        private static Region CreateFirstRegion(double minInput, double maxInput,
                                     double minOutput, double maxOutput, double midSlope)
        {
            double inputInterval = maxInput - minInput;
            double outputInterval = maxOutput - minOutput;
            double ratio = 2 * outputInterval / inputInterval;
            double slope = ratio - midSlope;
            double quadratic = (midSlope - outputInterval / inputInterval) / inputInterval;
            // slope is the derivative at minInput; linear and constant rewrite the piece in powers
            // of x.
            double linear = slope - 2 * minInput * quadratic;
            double constant = minOutput - minInput * (slope - minInput * quadratic);

            var returnVal = new Region();
            returnVal.MinInput = minInput;
            returnVal.MaxInput = maxInput;
            returnVal.MinOutput = minOutput;
            returnVal.MaxOutput = maxOutput;
            returnVal.A0 = constant;
            returnVal.A1 = linear;
            returnVal.A2 = quadratic;
            return returnVal;
        }
        /// <summary>
        /// If no piece contains the input, the failed assertion is followed by a fallback to
        /// MinOutput.
        /// </summary>
        public double GetOutputValue(double input)
        {
            RalvoBex.Assert(MinInput <= input);
            RalvoBex.Assert(input <= MaxInput);

            Region inElement = regions.FirstOrDefault(
                r => input >= r.MinInput && input <= r.MaxInput);

            double output;
            if (inElement == null)
            {
                RalvoBex.Assert(false, "LinearAccelerator.GetOutputValue: " +
                    "Error setting up mapping regions");

                output = MinOutput;
            }
            else
            {
                output = inElement.A2 * input * input +
                                        inElement.A1 * input + inElement.A0;
            }
            // Results within 0.0001 outside the output range are snapped onto its end; larger
            // excursions are returned unchanged.
            if (output > MaxOutput && output - MaxOutput < 0.0001)
                output = MaxOutput;
            if (output < MinOutput && MinOutput - output < 0.0001)
                output = MinOutput;
            return output;
        }
        public double GetInputValue(double output)
        {
            RalvoBex.Assert(MinOutput <= output);
            RalvoBex.Assert(output <= MaxOutput);

            // Pieces are searched by output range, so the lookup relies on each piece's outputs
            // lying between its MinOutput and MaxOutput.
            Region inElement = regions.FirstOrDefault(
                r => output >= r.MinOutput && output <= r.MaxOutput);

            double input;
            if (inElement == null)
            {
                RalvoBex.Assert(false, "LinearAccelerator.GetInputValue: "
                    + "Error setting up mapping regions");
                input = MinInput;
            }
            else
            {
                // A zero A2 marks the straight piece, solved directly; otherwise the +sqrt root of
                // the quadratic formula is taken, e.g. output 20 on the first example piece gives
                // (-0.4 + 1.2) / 0.032 = 25.
                input = inElement.A2.Equals(0) ? (output - inElement.A0) / inElement.A1
                    : (-inElement.A1 + Math.Sqrt(inElement.A1 * inElement.A1 -
                                        4 * inElement.A2 * (inElement.A0 - output)))
                                                   / (2 * inElement.A2);
            }
            // Same 0.0001 snap as GetOutputValue, applied to the input range.
            if (input > MaxInput && input - MaxInput < 0.0001)
                input = MaxInput;
            if (input < MinInput && MinInput - input < 0.0001)
                input = MinInput;
            return input;
        }
    }
}
