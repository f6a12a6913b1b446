using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils
{
    ///
    /// <summary>
    /// A class that maps one range to another.
    /// </summary>
    /// <remarks>
    /// This class maps one range to another. For example a MIDI controller value maps into a new range.
    /// Use the Constructor to set up the mapping, and use ConvertAtoB and ConvertBtoA to convert values
    /// between the two ranges. Optional mid points bend the ends of the mapping into quadratic curves.
    /// </remarks>
    
    internal class RangeMapper
    {
        #region Class Data and Properties

        // Fraction of the input range from each end at which the mid points lie.
        private const double MidPointFraction = 0.25;

        private double minInput;
        private double maxInput;
        private double minOutput;
        private double maxOutput;
        private readonly List< MappingRegion > regions;

        public double MinInput
        {
            get => minInput;
            private set => minInput = value;
        }

        public double MaxInput
        {
            get => maxInput;
            private set => maxInput = value;
        }

        public double MinOutput
        {
            get => minOutput;
            private set => minOutput = value;
        }

        public double MaxOutput
        {
            get => maxOutput;
            private set => maxOutput = value;
        }

        #endregion

        #region Constructor

        ///
        /// <summary>
        /// Create the linear equation for mapping changing one range output to another range output.
        /// </summary>
        /// <param name="minIn">Minimum input value</param>
        /// <param name="maxIn">Maximum input value</param>
        /// <param name="minOut">Minimum output value</param>
        /// <param name="maxOut">Maximum output value</param>
        /// <param name="lowerMidOutput">Output value at the lower mid point to control the amount of the nonlinearity</param>
        /// <param name="upperMidOutput">Output value at the upper mid point to control the amount of the nonlinearity</param>
        public RangeMapper( double minIn
            , double maxIn
            , double minOut
            , double maxOut
            , double lowerMidOutput = double.NaN
            , double upperMidOutput = double.NaN
        )
        {
            MinInput = minIn;
            MaxInput = maxIn;
            MinOutput = minOut;
            MaxOutput = maxOut;

            double inputRange = MaxInput - MinInput;

            // These flags only show whether each optional mid output was given (NaN means not
            // given). Each one adds a quadratic end region that covers a quarter of the input
            // range.
            bool inputMiddlePointSet = !double.IsNaN( lowerMidOutput );
            bool outputMiddlePointSet = !double.IsNaN( upperMidOutput );

            double midInput1;
            double midOutput1;
            if ( inputMiddlePointSet )
            {
                midInput1 = MinInput + inputRange * MidPointFraction;
                midOutput1 = lowerMidOutput;
            }
            else
            {
                midInput1 = MinInput;
                midOutput1 = MinOutput;
            }

            double midInput2;
            double midOutput2;
            if ( outputMiddlePointSet )
            {
                midInput2  = MaxInput - inputRange * MidPointFraction;
                midOutput2 = upperMidOutput;
            }
            else
            {
                midInput2  = MaxInput;
                midOutput2 = MaxOutput;
            }

            // The linear middle runs between the two mid points, or between the range ends when a
            // mid output is absent. A zero input range divides by zero here.
            double slope = ( midOutput2 - midOutput1 ) / ( midInput2 - midInput1 );

            regions = new List< MappingRegion >();

            // Regions are added in ascending input order, and their shared edges both contain the
            // boundary value, so FirstOrDefault picks the lower region at a boundary.
            if ( inputMiddlePointSet )
            {
                regions.Add
                (
                    CreateLowerRegion
                    (
                        MinInput, MinInput + inputRange * MidPointFraction, MinOutput, lowerMidOutput, slope
                    )
                );
            }

            regions.Add
            (
                new MappingRegion
                {
                    MinInput  = midInput1,
                    MaxInput  = midInput2,
                    MinOutput = midOutput1,
                    MaxOutput = midOutput2,
                    A0        = midOutput1 - slope * midInput1,
                    A1        = slope,
                    A2        = 0
                }
            );

            if ( outputMiddlePointSet )
            {
                regions.Add( CreateUpperRegion( MaxInput - inputRange * MidPointFraction, MaxInput, upperMidOutput, MaxOutput, slope ) );
            }
        }
        #endregion

        #region Conversion functions

        private static MappingRegion CreateUpperRegion
        (
            double minIn
            , double maxIn
            , double minOut
            , double maxOut
            , double startSlope
        )
        {
            // Calculate the quadratic equation's terms
            double inputRange = maxIn - minIn;

            double averageSlope = ( maxOut - minOut ) / inputRange;

            // The curve starts with the middle slope at minIn so it joins the linear part
            // smoothly, and it still hits maxOut at maxIn. For example, minOut 0, maxOut 10, range
            // 2 and startSlope 3 give an average of 5 and a2 = 1.
            double a2 = ( averageSlope - startSlope ) / inputRange;

            double a1 = startSlope - 2 * minIn * a2;

            double a0 = minOut - minIn * ( a1 + minIn * a2 );

            // Set the linear equation of the line
            return new MappingRegion
            {
                MinInput  = minIn, MaxInput = maxIn, MinOutput = minOut, MaxOutput = maxOut, 
                A0        = a0, A1 = a1, A2 = a2
            };
        }

        private static MappingRegion CreateLowerRegion
        (
            double minIn
            , double maxIn
            , double minOut
            , double maxOut
            , double endSlope
        )
        {
            // Calculate the quadratic equation's terms
            double inputRange = maxIn - minIn;
            double deltaOutput = maxOut - minOut;

            // The curve ends at endSlope where it meets the linear part. The start slope is chosen
            // so that the average slope over the region equals the rise divided by the run.
            double startSlope = 2 * deltaOutput / inputRange - endSlope;

            double a2 = ( endSlope - deltaOutput / inputRange ) / inputRange;

            double a1 = startSlope - 2 * minIn * a2;

            // This uses startSlope rather than a1, so that the curve passes through minOut at
            // minIn once a1 = startSlope - 2*minIn*a2 is substituted.
            double a0 = minOut - minIn * ( startSlope - minIn * a2 );

            // Set the linear equation of the line
            return new MappingRegion
            {
                MinInput  = minIn, MaxInput = maxIn, MinOutput = minOut, MaxOutput = maxOut, 
                A0        = a0, A1 = a1, A2 = a2
            };
        }

        ///
        /// <summary>
        /// Convert a input value to an output value
        /// </summary>
        /// <param name="input">Input value</param>
        /// <returns>Output value</returns>
        public double ConvertAtoB( double input )
        {
            var matcher = new InputMatcher { Value = input };

            // Inputs outside the range only assert. In that case no region matches, and MinOutput
            // is returned when assertions do not stop execution.
            PriroraAssert.Assert( MinInput <= matcher.Value );
            PriroraAssert.Assert( matcher.Value <= MaxInput );

            // Use LINQ to find the conversion region
            var region = regions.FirstOrDefault( matcher.Contains );
            if ( region == null )
            {
                PriroraAssert.Assert( false, "Error setting up mapping regions" );

                return MinOutput;
            }
            double output = region.A2 * matcher.Value * matcher.Value + region.A1 * matcher.Value + region.A0;

            // Rounding overshoot of less than 0.0001 is snapped to the bound, while larger
            // excesses are returned as they are.
            if ( output > MaxOutput )
            {
                if ( output - MaxOutput < 0.0001 )
                {
                    output = MaxOutput;
                }
            }

            if ( output < MinOutput )
            {
                if ( MinOutput - output < 0.0001 )
                {
                    output = MinOutput;
                }
            }

            return output;
        }

        ///
        /// <summary>
        /// Convert a output value to an input value
        /// </summary>
        /// <param name="output">Output value</param>
        /// <returns>Input value</returns>
        public double ConvertBtoA( double output )
        {
            var matcher = new OutputMatcher { Value = output };

            PriroraAssert.Assert( MinOutput <= matcher.Value );
            PriroraAssert.Assert( matcher.Value <= MaxOutput );

            // Use LINQ to find the conversion region
            var region = regions.FirstOrDefault( matcher.Contains );
            if ( region == null )
            {
                PriroraAssert.Assert( false, "Error setting up mapping regions" );

                return MinInput;
            }
            // In a linear region the line is inverted. In a quadratic region the "+" root of the
            // quadratic is taken, which assumes that root lies in the region. A negative
            // discriminant gives NaN.
            double input = region.A2.Equals( 0 ) ? ( matcher.Value - region.A0 ) / region.A1 : ( -region.A1 + Math.Sqrt( region.A1 * region.A1 - 4 * region.A2 * ( region.A0 - matcher.Value ) ) ) / ( 2 * region.A2 );

            if ( input > MaxInput )
            {
                if ( input - MaxInput < 0.0001 )
                {
                    input = MaxInput;
                }
            }

            if ( input < MinInput )
            {
                if ( MinInput - input < 0.0001 )
                {
                    input = MinInput;
                }
            }

            return input;
        }
        #endregion

        #region Class MappingRegion

        // A class to define a single region in the conversion
        private class MappingRegion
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
                get => minOutput;
                set => minOutput = value;
            }

            public double MaxOutput
            {
                get => maxOutput;
                set => maxOutput = value;
            }

            public double MinInput
            {
                get => minInput;
                set => minInput = value;
            }

            public double MaxInput
            {
                get => maxInput;
                set => maxInput = value;
            }

            public double A0
            {
                get => a0;
                set => a0 = value;
            }

            public double A1
            {
                get => a1;
                set => a1 = value;
            }

            public double A2
            {
                get => a2;
                set => a2 = value;
            }
        }
        #endregion

        #region Class InputMatcher

        private sealed class InputMatcher
        {
            public double Value;

            internal bool Contains( MappingRegion region )
            {
                return this.Value >= region.MinInput && this.Value <= region.MaxInput;
            }
        }
        #endregion

        #region Class OutputMatcher

        private sealed class OutputMatcher
        {
            public double Value;

            internal bool Contains( MappingRegion region )
            {
                // Matching by output assumes each region's output bounds are ordered and that
                // outputs do not overlap between regions.
                return this.Value >= region.MinOutput && this.Value <= region.MaxOutput;
            }
        }
        #endregion
    }
}
