/*
 * Converts between a control position and a travel value with a three-segment piecewise mapping
 * that stretches the middle of the travel range. The constructor fixes both ranges and their
 * breakpoints once. Each conversion then picks a segment by comparing its input against the
 * breakpoints and rescales within that segment. The static UseMe lets callers choose this law from
 * the display setting.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.Laws
{
    public class SpacemapRateLaw : ILaw
    {
        /// <summary>
        /// The middle 10% of the travel range is spread over the middle third of the control range.
        /// For travel 0..100 and control 0..300 the breaks are 45/55 and 100/200.
        /// </summary>
        private const double functionMiddleFraction = 0.1;
        private const double controlMiddleFraction = 1.0 / 3.0;
        private readonly double functionMin;
        private readonly double functionMax;
        private readonly double functionLowerBreak;
        private readonly double functionUpperBreak;
        private readonly double controlMax;
        private readonly double controlMin;
        private readonly double controlUpperBreak;
        private readonly double controlLowerBreak;

        public SpacemapRateLaw(RealPrepareEventArgs args, double maxPosition, double minPosition)
        {
            this.functionMax = args.TravelMax;
            this.functionMin = args.TravelMin;
            this.controlMin = minPosition;
            this.controlMax = maxPosition;

            // These calls must come after the four bounds are assigned, because they read those
            // fields.
            this.functionLowerBreak = this.LowerBreak(this.functionMin, this.functionMax, functionMiddleFraction);
            this.functionUpperBreak = this.UpperBreak(this.functionMin, this.functionMax, functionMiddleFraction);
            this.controlLowerBreak = this.LowerBreak(this.controlMin, this.controlMax, controlMiddleFraction);
            this.controlUpperBreak = this.UpperBreak(this.controlMin, this.controlMax, controlMiddleFraction);
        }

        /// <summary>
        /// A position equal to a break falls into the upper of its two segments; in the example
        /// above, control 150 lands in the middle segment and gives 50.
        /// </summary>
        public double ControlToFunction(double controlPosition) =>
            controlPosition < this.controlLowerBreak
                ? ValueInterpolation.LinearScale(controlPosition, this.controlMin, this.controlLowerBreak,
                    this.functionMin, this.functionLowerBreak)
                : (controlPosition < this.controlUpperBreak
                    ? ValueInterpolation.LinearScale(controlPosition, this.controlLowerBreak, this.controlUpperBreak,
                        this.functionLowerBreak, this.functionUpperBreak)
                    : ValueInterpolation.LinearScale(controlPosition, this.controlUpperBreak, this.controlMax,
                        this.functionUpperBreak, this.functionMax));

        /// <summary>
        /// Uses the same breakpoints and segments in reverse, so it undoes ControlToFunction.
        /// </summary>
        public double FunctionToControl(double functionValue) =>
            functionValue < this.functionLowerBreak
                ? ValueInterpolation.LinearScale(functionValue, this.functionMin, this.functionLowerBreak, this.controlMin,
                    this.controlLowerBreak)
                : (functionValue < this.functionUpperBreak
                    ? ValueInterpolation.LinearScale(functionValue, this.functionLowerBreak, this.functionUpperBreak, this.controlLowerBreak,
                        this.controlUpperBreak)
                    : ValueInterpolation.LinearScale(functionValue, this.functionUpperBreak, this.functionMax, this.controlUpperBreak,
                        this.controlMax));

        /// <summary>
        /// Equals min + halfRange * (1 - fraction), a point below the midpoint by that fraction of
        /// half the range; UpperBreak is its mirror above.
        /// </summary>
        private double LowerBreak(double min, double max, double fraction)
        {
            double halfRange = (max - min) / 2;

            return halfRange - halfRange * fraction + min;
        }

        private double UpperBreak(double min, double max, double fraction)
        {
            double halfRange = (max - min) / 2;

            return halfRange + halfRange * fraction + min;
        }

        public static bool UseMe(PrepareEventArgs prepareEventArgs) =>
            prepareEventArgs.DisplayAs == DisplayAs.DisplayAsSpacemapRate;

        /// <summary>
        /// Forwards to the static check, so the law can be tested before an instance exists as well
        /// as through the interface.
        /// </summary>
        bool ILaw.UseMe(PrepareEventArgs prepareEventArgs) => UseMe(prepareEventArgs);
    }
}
