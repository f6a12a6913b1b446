/*
 * Converts between a control position and a gain using a piecewise-linear table. The table pairs
 * gain points with fader positions, and the static constructor picks both once per product family.
 * Each instance rescales those fader positions into its own control range, so conversions pair the
 * instance's controlPositions with the shared GainValues by index. ControlToFunction reads as
 * OffGain below the first point and clamps to MaxGain at the top. FunctionToControl inverts the
 * mapping and sends gains below MinGain to the minimum position, and UseMe accepts only
 * gain-displayed arguments whose travel runs from OffGain to MaxGain.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.TalbeVik.Laws
{
    public class FaderGainLaw : ILaw
    {
        private static readonly double[] GainValues;
        private static readonly double FaderStart;

        static FaderGainLaw()
        {
            if (Options.Options.IsLiveFamily || Options.Options.IsBroadcastFamily || Options.Options.IsDanteControllerFamily)
            {
                // Gains ascend and match FaderPositions index by index; both arrays must rise for
                // the binary search in MapValue to work.
                GainValues = new double[] {-85, -50, -40, -30, -20, -10, -5, 0, 5, 10};
                FaderStart = 20.0;
                FaderOrigin = 0.0;
                FaderPositions = new double[] { FaderStart, 414, 838, 1303, 1816, 2368, 2802, 3241, 3674, 4095 };
            }
            else if (Options.Options.IsControlRoomCoreFamily)
            {
                GainValues = new double[] {-85, -60, -40, -30, -20, -10, -5, 0, 6, 12};
                FaderStart = 80.0;
                FaderOrigin = 0.0;
                FaderPositions = new double[] { 1154 + FaderStart, 3849, 7334, 11060, 14863, 19605, 23060, 26458, 29885, 32767 };
            }
            else
            {
                // The two-point table below reduces the law to one straight segment from -85 to
                // 10.
                PriroraAssert.Fail("No FaderGainLaw specified for this product family");
                GainValues = new double[] {-85, 10 };
                FaderStart = 20.0;
                FaderOrigin = 0.0;
                FaderPositions = new double[] { FaderStart, 4095 };
            }
            // MapValue uses one index into both arrays, so their lengths must agree.
            PriroraAssert.Assert(GainValues.Length == FaderPositions.Length);

            PointCount = GainValues.Length;
            LastIndex = PointCount - 1;
            // E.g. the Live family gives 4095 - 0 = 4095 and the control-room family gives 32767.
            FaderRange = FaderPositions[LastIndex] - FaderOrigin;
            MaxGain = GainValues[LastIndex];
            MinGain = GainValues[0];
        }

        private static readonly double FaderOrigin;
        private static readonly double[] FaderPositions;
        private static readonly int PointCount;
        private static readonly double FaderRange;
        private static readonly double MaxGain;
        private static readonly double MinGain;

        private const int FirstIndex = 0;
        private static readonly int LastIndex;

        /// <summary>
        /// Sentinel returned for a fully closed fader; UseMe also requires TravelMin to equal it.
        /// </summary>
        private const double OffGain = -10000;

        private readonly double[] controlPositions = new double[PointCount];

        private readonly double minControlPosition;
        private readonly double maxControlPosition;

        public FaderGainLaw(RealPrepareEventArgs prepareEventArgs, double maxControlPosition, double minControlPosition)
        {
            if (!UseMe(prepareEventArgs))
                throw new ArgumentException("Function's prepareEventArgs incompatible with FaderGainLaw");

            this.minControlPosition = minControlPosition;
            this.maxControlPosition = maxControlPosition;

            // Worked example: the Live family with controls 0 to 4095 gives scale 1, so
            // controlPositions equal FaderPositions and control 3241 is exactly 0 dB.
            var scale = (this.maxControlPosition - this.minControlPosition) / FaderRange;
            for (int i = 0; i < PointCount; i++)
                controlPositions[i] = (FaderPositions[i] - FaderOrigin) * scale + this.minControlPosition;
        }

        public static bool UseMe(PrepareEventArgs prepareEventArgs)
        {
            var travelLimitsPrepareEventArgs = prepareEventArgs as RealPrepareEventArgs;
            return
                travelLimitsPrepareEventArgs != null &&
                travelLimitsPrepareEventArgs.DisplayAs == DisplayAs.DisplayAsGain &&
                travelLimitsPrepareEventArgs.TravelMin == OffGain &&
                travelLimitsPrepareEventArgs.TravelMax == MaxGain;
        }

        bool ILaw.UseMe(PrepareEventArgs prepareEventArgs)
        {
            return UseMe(prepareEventArgs);
        }


        private static double Interpolate(double mappingValue, double map0, double map1, double val0, double val1)
        {
            // Linear blend between the two bracketing points; map0 and map1 must differ. E.g.
            // 3457.5, between 3241 (0 dB) and 3674 (5 dB), gives ratio 0.5 and 2.5 dB.
            var inputRatio = (mappingValue - map0) / (map1 - map0);
            return val0 + inputRatio * (val1 - val0);
        }

        private static double MapValue(double mappingValue, double[] maps, double[] vals)
        {
            // BinarySearch returns the index of an exact match, or else the bitwise complement of
            // the first larger element's index, which is turned back into the upper bracketing
            // index.
            var index = Array.BinarySearch(maps, mappingValue);
            double value;
            if (index < 0)
            {
                // find the nearest point to interpolate
                index = ~index;
                // Zero means the value lies below the first point and PointCount means it lies
                // above the last; both clamp to the end value instead of extrapolating.
                if (index <= 0)
                    value = vals[0];
                else if (index > LastIndex)
                    value = vals[LastIndex];
                else
                    value = Interpolate(mappingValue, maps[index - 1], maps[index], vals[index - 1], vals[index]);
            }
            else
            {
                value = vals[index];
            }

            return value;
        }

        public double ControlToFunction(double controlPosition)
        {
            double result;
            // With scale 1 and minimum 0 the first point is 20, so control 10 yields -10000 rather
            // than -85.
            if (controlPosition < controlPositions[0] || controlPosition == minControlPosition)
                result = OffGain;
            else if (controlPosition >= maxControlPosition) result = MaxGain;
            else result = MapValue(controlPosition, controlPositions, GainValues);
            return result;
        }

        public double FunctionToControl(double functionValue)
        {
            double result;
            // Anything below -85, OffGain included, maps to the minimum position; gains above
            // MaxGain clamp to the last control position inside MapValue.
            if (functionValue < MinGain) result = minControlPosition;
            else result = MapValue(functionValue, GainValues, controlPositions);
            return result;
        }
    }
}
