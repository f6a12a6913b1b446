/*
 * Maps a control position to a function value and back through a table of reference points and
 * function values, interpolating between neighbouring entries. The configuration object validates
 * the table and caches its ends, and the law's constructor rescales the reference points linearly
 * onto the caller's control range so both directions search ready-made arrays. ControlToFunction
 * and FunctionToControl clamp outside the scaled section to the table's end values or control
 * limits, apply optional mirror inversion on the control side, and share Interpolate. Suitability
 * is decided by exact equality of the prepare arguments' travel limits with the table's first and
 * last values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;

namespace PRIRORA.TalbeVik.Laws
{
    /// <summary>
    /// Provides a base calls for implementing a piecewise linear law mapping
    /// When debugging this class the Severity Viewer records the most likely cause of a debug break.  This could mean that an exception was captured but the control 
    /// returned to the debugger to allowing the developer to inspect the callstack. In those cases, we should make sure that an error message has been logged through 
    /// SeverityTraceSource like Log.TraceEvent() or as appropriate. The user really shouldn’t be aware of an issue like this unless they have the viewer open
    /// and they see the message in the log and realize that they’re running the application through the debugger.
    /// To eliminate the breaks while debugging features and fixes, unload "Severity.dll" from the symbols mgr.
    /// </summary>
    public abstract class PiecewiseLaw : ILaw
    {
        private readonly PiecewiseLawConfigData lawConfig;
        /// <summary>
        /// Reference points rescaled onto the control range, index-aligned with FunctionValues.
        /// </summary>
        private readonly double[] controlPoints;
        private readonly double minControlPosition;
        private readonly double maxControlPosition;
        private readonly double minScaledControlPosition;
        private readonly double maxScaledControlPosition;

        private enum InterpolationType { Linear = 0, LinToLog = 1, LogToLin = 2 }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("PiecewiseLaw", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// Holds the table and its derived limits. The scaled indices mark the interpolated
        /// section, and with a constant first or last section the outer point is reached only by
        /// clamping.
        /// </summary>
        protected class PiecewiseLawConfigData
        {
            private readonly double[] functionValueArray;
            private readonly IReadOnlyList<double> refPointList;
            private readonly int numPoints;
            private readonly double minRefPosition;
            private readonly double maxRefPosition;
            private readonly int maxIndex;
            private readonly int minScaledIndex;
            private readonly int maxScaledIndex;
            private readonly double minValue;
            private readonly double maxValue;
            private readonly double minScaledValue;
            private readonly double maxScaledValue;
            private readonly ScaleType activeScaleType;
            private readonly bool isInverted;

            public PiecewiseLawConfigData(IReadOnlyList<double> functionValues,
                IReadOnlyList<double> refPoints,
                bool firstSectionConstantValue = false,
                bool lastSectionConstantValue = false,
                bool inverted = false,
                ScaleType scaleType = ScaleType.Linear)
            {
                // The two lists pair by index. At least three points are needed, or four when
                // either end section is constant, so two or more points always remain for
                // interpolation.
                PriroraAssert.Assert(functionValues.Count == refPoints.Count);
                PriroraAssert.Assert(functionValues.Count > (firstSectionConstantValue || lastSectionConstantValue ? 3 : 2));

                // Function values are copied into an array because Interpolate passes them to
                // Array.BinarySearch; ref points are kept as the given list and read by index.
                functionValueArray = functionValues.ToArray();
                refPointList = refPoints;
                isInverted = inverted;
                activeScaleType = scaleType;

                numPoints = FunctionValues.Length;
                maxIndex = NumPoints - 1;
                minRefPosition = refPoints[0];
                maxRefPosition = refPoints[NumPoints - 1];
                minValue = functionValues[0];
                maxValue = functionValues[NumPoints - 1];
                minScaledIndex = firstSectionConstantValue ? 1 : 0;
                minScaledValue = functionValues[MinScaledIndex];
                maxScaledIndex = lastSectionConstantValue ? MaxIndex - 1 : MaxIndex;
                maxScaledValue = functionValues[MaxScaledIndex];

                // Only the first interpolated value is tested, because values below it are clamped
                // and never reach logarithmic interpolation. A negative one makes the law fall
                // back to linear scaling after the assert.
                if (scaleType == ScaleType.Logarithmic && MinScaledValue < 0.0)
                {
                    PriroraAssert.Assert(false, "PiecewiseLaw doesn't support negative values with Logarithmic scaling");
                    activeScaleType = ScaleType.Linear;
                }
            }

            public double[] FunctionValues => functionValueArray;

            public IReadOnlyList<double> RefPoints => refPointList;

            public int NumPoints => numPoints;

            public double MinRefPosition => minRefPosition;

            public double MaxRefPosition => maxRefPosition;

            // indices are inclusive
            public int MinIndex => 0;

            public int MaxIndex => maxIndex;

            public int MinScaledIndex => minScaledIndex;

            public int MaxScaledIndex => maxScaledIndex;

            public double MinValue => minValue;

            public double MaxValue => maxValue;

            public double MinScaledValue => minScaledValue;

            public double MaxScaledValue => maxScaledValue;

            public ScaleType ScaleType => activeScaleType;

            public bool Inverted => isInverted;
        }

        protected PiecewiseLaw(PiecewiseLawConfigData configData, RealPrepareEventArgs prepareEventArgs, double maxControlPosition, double minControlPosition)
        {
            // An unsupported scale type is only logged; both directions then interpolate linearly,
            // since they test only for Logarithmic.
            if (configData.ScaleType != ScaleType.Linear && configData.ScaleType != ScaleType.Logarithmic)
            {
                Log.TraceEvent(System.Diagnostics.TraceEventType.Error, "Scale type {0} not supported", configData.ScaleType);
            }

            // Compatibility is checked again here, so building a law directly with mismatched
            // travel limits throws.
            if (!UseMe(configData, prepareEventArgs))
                throw new ArgumentException("Function's prepareEventArgs incompatible with PiecewiseGainLaw");

            this.lawConfig = configData;
            this.controlPoints = new double[this.lawConfig.NumPoints];
            this.minControlPosition = minControlPosition;
            this.maxControlPosition = maxControlPosition;

            // Build default scaled function (0 to 1 position)
            double controlPosition2FunctionPositionScale = (this.maxControlPosition - this.minControlPosition) / (this.lawConfig.MaxRefPosition - this.lawConfig.MinRefPosition);

            // Example: ref points 0 to 4095 mapped onto control 0 to 1 give a scale of 1/4095, so
            // ref point 3241 lands at about 0.7914. The first and last ref points must differ, or
            // the scale divides by zero.
            for (int i = 0; i < this.lawConfig.NumPoints; i++)
            {
                this.controlPoints[i] = (this.lawConfig.RefPoints[i] - this.lawConfig.MinRefPosition) * controlPosition2FunctionPositionScale + this.minControlPosition;
            }

            this.minScaledControlPosition = this.controlPoints[this.lawConfig.MinScaledIndex];
            this.maxScaledControlPosition = this.controlPoints[this.lawConfig.MaxScaledIndex];
        }

        /// <summary>
        /// Only RealPrepareEventArgs can be compatible. The comparison uses exact double equality
        /// with the table's first and last values, not the scaled ones.
        /// </summary>
        protected static bool UseMe(PiecewiseLawConfigData configData, PrepareEventArgs prepareEventArgs)
        {
            if (!(prepareEventArgs is RealPrepareEventArgs realEventArgs))
                return false;

            return realEventArgs.TravelMin == configData.MinValue && realEventArgs.TravelMax == configData.MaxValue;
        }

        /// <summary>
        /// The interface call goes through the virtual UseThisLaw so derived laws can add
        /// conditions, such as requiring display as gain.
        /// </summary>
        bool ILaw.UseMe(PrepareEventArgs prepareEventArgs) => this.UseThisLaw(prepareEventArgs);

        protected virtual bool UseThisLaw(PrepareEventArgs prepareEventArgs)
            => UseMe(this.lawConfig, prepareEventArgs);

        /// <summary>
        /// Searches the first array, which must be sorted ascending, and returns the matching entry
        /// of the second. An exact hit returns that entry directly. Otherwise the complement of the
        /// search result is the index of the first larger element, and that entry and the one
        /// before it bracket the value. A value before the first entry or past the last one clamps
        /// to the end entries.
        /// </summary>
        double Interpolate(double inputValue, double[] output, double[] input, InterpolationType interpolation)
        {
            int minIndex = this.lawConfig.MinIndex;
            int maxIndex = this.lawConfig.MaxIndex;

            int i = Array.BinarySearch(output, inputValue);

            double interpolatedValue;
            if (i < 0)
            {
                i = ~i;
                if (i <= 0)
                {
                    interpolatedValue = input[minIndex];
                }
                else if (i > maxIndex)
                {
                    interpolatedValue = input[maxIndex];
                }
                else if (interpolation == InterpolationType.LinToLog)
                {
                    interpolatedValue = ValueInterpolation.LinToLogScale(inputValue, output[i - 1], output[i], input[i - 1], input[i]);
                }
                else if (interpolation == InterpolationType.LogToLin)
                {
                    interpolatedValue = ValueInterpolation.LogToLinScale(inputValue, output[i - 1], output[i], input[i - 1], input[i]);
                }
                else
                {
                    interpolatedValue = ValueInterpolation.LinearScale(inputValue, output[i - 1], output[i], input[i - 1], input[i]);
                }
            }
            else
            {
                interpolatedValue = input[i];
            }

            return interpolatedValue;
        }

        public double ControlToFunction(double controlPosition)
        {
            double minValue = this.lawConfig.MinValue;
            double maxValue = this.lawConfig.MaxValue;

            double function;
            double modifiedControlPosition = this.ApplyInversion(controlPosition);

            // The equality test returns the exact lower limit directly even when the first section
            // is not constant, where minScaledControlPosition equals minControlPosition. Example:
            // with ref points 0, 20, …, 4095 on control 0 to 1 and a constant first section,
            // positions below about 0.0049 return the first table value.
            if (modifiedControlPosition < this.minScaledControlPosition || modifiedControlPosition == this.minControlPosition)
            {
                function = minValue;
            }
            else if (modifiedControlPosition > this.maxScaledControlPosition || modifiedControlPosition == this.maxControlPosition)
            {
                function = maxValue;
            }
            else
            {
                // Logarithmic tables use lin-to-log here and log-to-lin in FunctionToControl, so
                // the two directions use matching curves.
                InterpolationType unit = this.lawConfig.ScaleType == ScaleType.Logarithmic ? InterpolationType.LinToLog : InterpolationType.Linear;
                function = this.Interpolate(modifiedControlPosition, this.controlPoints, this.lawConfig.FunctionValues, unit);
            }
            return function;
        }

        public double FunctionToControl(double functionValue)
        {
            double controlPosition;
            // Example: with first values -10000 and -85 and a constant first section, -90 gives
            // minControlPosition. -85 is an exact search match and returns the second control
            // point.
            if (functionValue < this.lawConfig.MinScaledValue || functionValue == this.lawConfig.MinValue)
            {
                controlPosition = this.minControlPosition;
            }
            else if (functionValue > this.lawConfig.MaxScaledValue || functionValue == this.lawConfig.MaxValue)
            {
                controlPosition = this.maxControlPosition;
            }
            else
            {
                InterpolationType unit = this.lawConfig.ScaleType == ScaleType.Logarithmic ? InterpolationType.LogToLin : InterpolationType.Linear;
                controlPosition = this.Interpolate(functionValue, this.lawConfig.FunctionValues, this.controlPoints, unit);
            }

            // Inversion comes after the lookup here and before it in ControlToFunction. The mirror
            // is its own inverse, so the two directions stay consistent.
            controlPosition = this.ApplyInversion(controlPosition);

            return controlPosition;
        }

        /// <summary>
        /// Mirrors a position within the control range: with limits 0 and 1, 0.25 becomes 0.75 and
        /// 0.75 becomes 0.25.
        /// </summary>
        private double ApplyInversion(double position)
        {
            return this.lawConfig.Inverted
                ? this.minControlPosition + (this.maxControlPosition - position)
                : position;
        }
    }
}
