using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.TalbeVik.Laws
{
    public class SpacemapSpreadLaw : ILaw
    {
        private readonly double functionRange;
        private readonly double controlRange;

        public SpacemapSpreadLaw(RealPrepareEventArgs args, double maxPosition, double minPosition)
        {
            this.functionRange = args.TravelMax - args.TravelMin;
            this.controlRange = maxPosition - minPosition;
        }

        /// <summary>
        /// Adding 1 keeps the logarithm defined at zero travel. With a travel range of 99, half the
        /// slider range gives 10^1 - 1 = 9, and the full range gives 99.
        /// </summary>
        public double ControlToFunction(double controlPosition) =>
            Math.Pow(10.0, (controlPosition / this.controlRange)
                           * Math.Log10(this.functionRange + 1)) - 1.0;

        /// <summary>
        /// This is the inverse of ControlToFunction; a value of 0 maps to position 0.
        /// </summary>
        public double FunctionToControl(double functionValue) =>
            (Math.Log10(functionValue + 1) / Math.Log10(this.functionRange + 1)) * this.controlRange;

        public static bool UseMe(PrepareEventArgs prepareEventArgs) =>
            prepareEventArgs.DisplayAs == DisplayAs.DisplayAsSpacemapSpread;

        bool ILaw.UseMe(PrepareEventArgs prepareEventArgs) => UseMe(prepareEventArgs);
    }
}
