/*
 * Maps control positions to travel values on a logarithmic curve and back, so equal control steps
 * give finer travel steps near the travel minimum. The constructor stores the two minimums and
 * ranges that both conversions share.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.Laws
{
    public class SpacemapSpreadLaw : ILaw
    {
        private readonly double functionRange;
        private readonly double controlRange;
        private readonly double functionMin;
        private readonly double controlMin;

        public SpacemapSpreadLaw(RealPrepareEventArgs args, double maxPosition, double minPosition)
        {
            this.functionRange = args.TravelMax - args.TravelMin;
            this.controlRange = maxPosition - minPosition;
            this.functionMin = args.TravelMin;
            this.controlMin = minPosition;
        }

        /// <summary>
        /// The normalized position t scales the exponent, so t = 0 gives the minimum and t = 1 the
        /// maximum. With range 99, t = 0.5 gives 10^1 - 1 = 9 above the minimum; the +1 keeps the
        /// logarithm positive.
        /// </summary>
        public double ControlToFunction(double controlPosition) =>
            Math.Pow(10.0, ((controlPosition - this.controlMin) / this.controlRange)
                           * Math.Log10(this.functionRange + 1)) - 1.0 + this.functionMin;

        /// <summary>
        /// This is the inverse of ControlToFunction; the travel minimum maps to the minimum position.
        /// </summary>
        public double FunctionToControl(double functionValue) =>
            (Math.Log10(functionValue - this.functionMin + 1) / Math.Log10(this.functionRange + 1)) * this.controlRange + this.controlMin;

        public static bool UseMe(PrepareEventArgs prepareEventArgs) =>
            prepareEventArgs.DisplayAs == DisplayAs.DisplayAsSpacemapSpread;

        bool ILaw.UseMe(PrepareEventArgs prepareEventArgs) => UseMe(prepareEventArgs);
    }
}
