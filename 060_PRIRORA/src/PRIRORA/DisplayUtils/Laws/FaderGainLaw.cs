using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils.Laws
{
    /// <summary>
    /// Implement the gain law found on the fader boards.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class embodies the conversion between fader control position and gain in dB.
    /// </para>
    /// </remarks>
    public class FaderGainLaw : ILaw
    {
        #region Constants
        private static readonly double[] DecibelPoints;
        private const double MinControlPoint = 20d;
        private const double ControlOffset = 0;
        private static readonly double[] ControlPoints;

        private static readonly int PointCount;
        private static readonly int FirstIndex;
        private static readonly int LastIndex;
        private static readonly double ControlRange;
        private static readonly double MinusInfinity;
        private static readonly double MaxDecibels;
        private static readonly double MinDecibels;

        #endregion

        #region Constructor
        static FaderGainLaw()
        {
            // The two tables are parallel and both must ascend for the binary searches. For
            // example, raw control 3241 corresponds to 0 dB.
            DecibelPoints = new[] { -85d, -50d, -40d, -30d, -20d, -10d, -5d, 0d, 5d, 10d };
            ControlPoints = new[] { MinControlPoint, 414d, 838d, 1303d, 1816d, 2368d, 2802d, 3241d, 3674d, 4095d };
            
            PointCount = DecibelPoints.Length;
            FirstIndex = 0;
            LastIndex = PointCount - 1;
            // ControlOffset is zero, so the range is 4095. The first point, 20, is not subtracted,
            // so 0..20 lies below the table.
            ControlRange = ControlPoints[LastIndex] - ControlOffset;

            // This is the sentinel for minus infinity; UseMe compares travel minimum against it
            // exactly.
            MinusInfinity = -10000;
            MaxDecibels = DecibelPoints[LastIndex];
            MinDecibels = DecibelPoints[FirstIndex];

            PriroraAssert.Assert(DecibelPoints.Length == ControlPoints.Length);
            PriroraAssert.Assert(DecibelPoints.Length == PointCount);
        }
        #endregion

        #region Member variables
        private readonly double[] controlPositions = new double[PointCount];
        private readonly double minControlPosition;
        private readonly double maxControlPosition;
        #endregion

        /// <summary>
        /// New fader gain law.
        /// </summary>
        /// <remarks>Call only if the conditions defining the behavior of a FaderGainLaw
        /// function are observed: the value is displayed as decibels, and its travel
        /// minimum and maximum are minus infinity and the top decibel point.
        /// 
        /// Use the static method UseMe() to check the prepareEventArgs for applicability.
        /// </remarks>
        /// <param name="prepareEventArgs"></param>
        /// <param name="maxControlPosition"></param>
        /// <param name="minControlPosition"></param>
        public FaderGainLaw(RealPrepareEventArgs prepareEventArgs, double maxControlPosition, double minControlPosition)
        {
            if (!UseMe(prepareEventArgs))
            {
                throw new ArgumentException("Function's prepareEventArgs incompatible with FaderGainLaw");
            }
            this.minControlPosition = minControlPosition;
            this.maxControlPosition = maxControlPosition;

            //ensure the control points are mapped to the full range of the control positions
            var factor = (this.maxControlPosition - this.minControlPosition) / ControlRange;
            for (int i = 0; i < PointCount; i++)
            {
                controlPositions[i] = (ControlPoints[i] - ControlOffset) * factor + this.minControlPosition;
            }
        }

        public static bool UseMe(PrepareEventArgs prepareEventArgs)
        {
            RealPrepareEventArgs realPrepareEventArgs = prepareEventArgs as RealPrepareEventArgs;
            // Exact double equality: the travel must be precisely -10000 and 10 dB.
            return realPrepareEventArgs != null && realPrepareEventArgs.DisplayAs == DisplayAs.DisplayAsGain
                   && realPrepareEventArgs.TravelMin == MinusInfinity && realPrepareEventArgs.TravelMax == MaxDecibels;
        }

        bool ILaw.UseMe(PrepareEventArgs prepareEventArgs)
        {
            return UseMe(prepareEventArgs);
        }


        #region ILaw Members

        private static double Interpolate(double value, double lowerPoint, double upperPoint, double lowerResult, double upperResult)
        {
            var factor = (value - lowerPoint) / (upperPoint - lowerPoint);
            return lowerResult + factor * (upperResult - lowerResult);
        }

        /// <summary>
        /// Converts between control positions and function values.
        /// </summary>
        /// <param name="value">value to look up</param>
        /// <param name="points">points in ascending order</param>
        /// <param name="results">results associated with the points</param>
        /// <returns>corresponding interpolated result</returns>
        private static double Lookup(double value, double[] points, double[] results)
        {
            // Needs ascending points. A non-negative index is an exact hit on a table point.
            var index = Array.BinarySearch(points, value);

            double result;
            if (index < 0)
            {
                //value not found, index is bitwise complement of next larger index
                index = ~index;

                //value is before the first control point
                if (index <= 0)
                {
                    result = results[FirstIndex];
                }
                    //value is after the last control point
                else if (index > LastIndex)
                {
                    result = results[LastIndex];
                }
                    //value is between two control points
                else
                {
                    result = Interpolate(value, points[index - 1], points[index],
                                          results[index - 1], results[index]);
                }
            }
            else
            {
                result = results[index];
            }
            return result;
        }

        /// <summary>
        /// Convert from control surface position to display gain in dB.
        /// </summary>
        /// <param name="controlPosition">the surface control position; positions below the first control point or
        /// at the minimum produce the display representation of "minus infinity" or mute.</param>
        /// <returns></returns>
        public double ControlToFunction(double controlPosition)
        {
            double functionValue;
            // Below the first point, or exactly at the minimum position, the fader reads as mute,
            // not -85 dB.
            if (controlPosition < controlPositions[FirstIndex] || controlPosition == minControlPosition)
            {
                functionValue = MinusInfinity;
            }
            else if (controlPosition >= maxControlPosition)
            {
                functionValue = MaxDecibels;
            }
            else functionValue = Lookup(controlPosition, controlPositions, DecibelPoints);

            return functionValue;
        }

        /// <summary>
        /// Convert from a display gain in dB to the control surface position.
        /// 
        /// Gains below the lowest decibel point return the control minimum.
        /// </summary>
        /// <param name="functionValue">Gain in decibels.</param>
        /// <returns>The control position between the minimum and maximum control positions</returns>
        public double FunctionToControl(double functionValue)
        {
            double controlPosition;
            // Gains below -85, including the mute sentinel, send the fader to its minimum
            // position, not to the -85 dB point.
            if (functionValue < MinDecibels)
            {
                controlPosition = minControlPosition;
            }
            else
            {
                controlPosition = Lookup(functionValue, DecibelPoints, controlPositions);
            }
            return controlPosition;
        }
        #endregion
    }
}
