/*
 * Computes a gate's static input-to-output curve in dB on top of DynGraphCalc, using its Threshold
 * and Knee with a range floor, a slope and an invert flag. Below the knee the output falls faster
 * than the input, by slope minus 1 dB per dB under Threshold. A parabola joins that line to unity
 * gain across the knee, and the attenuation never passes range. CalculatePlotData fills one output
 * per plot input level and also moves the point where the floor is reached.
 */
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.DisplayUtils
{
    public class GateDynGraphCalc : DynGraphCalc
    {
        private double range;
        private double slope;
        private bool invert;
        private double rangePosition;


        public GateDynGraphCalc(int numPoints, double plotRange) : base(plotRange)
        {
            range = 0.0;
            slope = 2.0;
            RangePosition = 0.0;
            SetNumPoints(numPoints);
        }

        public double RangePosition
        {
            get { return rangePosition; }
            private set { rangePosition = value; }
        }

        public int RangePoint
        {
            get { return RoundAndLimit(RangePosition); }
        }

        /// <summary>
        /// Only non-null arguments change state; dynChanged records whether any gate value really
        /// differs and goes with threshold and knee to the base call, made after the lock is
        /// released.
        /// </summary>
        public void SetValues(double? range = null, double? slope = null, double? threshold = null, double? knee = null, bool? invert = null)
        {
            var dynChanged = false;
            lock (DataLock)
            {
                if (range.HasValue)
                {
                    dynChanged |= range.Value != this.range;
                    this.range = range.Value;
                }

                if (slope.HasValue)
                {
                    dynChanged |= slope.Value != this.slope;
                    this.slope = slope.Value;
                }

                if (invert.HasValue)
                {
                    dynChanged |= !invert.Value.Equals(this.invert);
                    this.invert = invert.Value;
                }
            }

            base.SetValues(dynChanged, threshold, knee);
        }

        protected override void CalculatePlotData()
        {
            lock (DataLock)
            {
                UpdateRangePosition();
                GetDiffCoeffsAndConst(out var aCoeff, out var bCoeff, out var cConst);
                var outputArray = new double[NumPoints];
                for (var j = 0; j < NumPoints; j++)
                {
                    outputArray[j] = DoGateOutput(PlotInputLevels[j], aCoeff, bCoeff, cConst);
                }

                SetNewPlotValues(outputArray);
            }
        }

        private void UpdateRangePosition()
        {
            // Attenuation reaches range after -range/(slope-1) dB: range -20 with slope 2 gives 20
            // dB, or 40 points if DbPerPoint is 0.5. A slope of 1 uses 1e6 dB instead, and the
            // result is kept at least 1 point.
            var deltaPointsNoParamLimits = (slope - 1.0) != 0 ? (-range / (slope - 1.0)) : 1e6;
            var deltaPoints = RangeLimitHelper.RangeLimit(deltaPointsNoParamLimits / DbPerPoint, 1.0, double.MaxValue);

            RangePosition = invert ? (ThresholdPosition + deltaPoints) : (ThresholdPosition - deltaPoints);
        }

        /// <summary>For a particular dB level of input, calculate the output in dB, and return it.</summary>
        /// <param name="inputPosition">Point that corresponds to the pdB input.</param>
        /// <returns>The output point calculated.</returns>
        public override double CalculateOutputValueDb(double inputPosition)
        {
            lock (DataLock)
            {
                GetDiffCoeffsAndConst(out var dynAScale, out var dynBScale, out var dynCConst);
                return DoGateOutput(GetInputLevel(inputPosition), dynAScale, dynBScale, dynCConst);
            }
        }

        /// <summary>
        /// Calculate the coefficients of the parabolas.
        /// </summary>
        private void GetDiffCoeffsAndConst(out double dynAScale, out double dynBScale, out double dynCConst)
        {
            // The parabola meets the outer line at Threshold - Knee/2 and reaches zero difference
            // at Threshold + Knee/2, so the curve is continuous at both edges; with Knee 0 the
            // knee branch can't be reached.
            dynAScale = (1.0 - slope) / (2.0 * Knee);
            dynBScale = ((slope - 1.0) * (2.0 * Threshold + Knee)) / Knee;
            dynCConst = Threshold + Knee / 2.0;
        }

        private double DoGateOutput(double dynInputLevel, double dynAScale, double dynBScale, double dynCConst)
        {
            // Invert mirrors the input about Threshold so the attenuation acts above it; the
            // difference is still added to the real input.
            var xVal = invert ? (2 * Threshold - dynInputLevel) : dynInputLevel;
            double difference;
            if (xVal <= Threshold - Knee / 2.0)
            {
                difference = (Threshold - xVal) * (1 - slope);
            }
            else if (xVal < Threshold + Knee / 2.0)
            {
                difference = dynAScale * ((xVal + dynCConst) * (xVal + dynCConst)) + dynBScale * xVal;
            }
            else
            {
                difference = 0.0;
            }

            // Range is a floor on the difference: with Threshold -40, slope 2 and range -20, input
            // -70 gives -30, clamped to -20, so output -90.
            if (difference < range)
            {
                difference = range;
            }

            return dynInputLevel + difference;
        }
    }
}
