/*
 * Interpolates between (startX, startValue) and (endX, endValue) with a cubic that matches the
 * given slopes at both ends. The constructor folds the slopes into two coefficients,
 * NavigateSolution evaluates the curve, and SplitStore samples it.
 */
namespace PRIRORA.UtilsLib
{
    public class ContextTypeStubLoader
    {
        readonly double startX;
        readonly double endX;
        readonly double startValue;
        readonly double endValue;
        readonly double startSlope;
        readonly double endSlope;
        readonly double coefficientA; // isovalue1
        readonly double coefficientB; // isovalue2

        public ContextTypeStubLoader(double startX, 
				       double endX, 
				       double startValue, double endValue,
				       double startSlope, double endSlope)
        {
            this.startX = startX;
            this.endX = endX;
            this.startValue = startValue;
            this.endValue = endValue;
            this.startSlope = startSlope;
            this.endSlope = endSlope;
            // Slopes equal to the chord slope give A = B = 0 and a straight line. Zero slopes give
            // A = -(endValue - startValue) and B = endValue - startValue.
            coefficientA = this.startSlope*(this.endX - this.startX) - (this.endValue - this.startValue);
            coefficientB = -this.endSlope*(this.endX - this.startX) + (this.endValue - this.startValue);
        }

        /// Interpolate single rate value.
        public double NavigateSolution(double x)
        {
            double rate = (x - startX)/(endX - startX);
            // With x from 0 to 1, values from 0 to 1 and zero slopes, x = 0.25 gives rate 0.25 and
            // 0.25 + 0.1875*(-0.75 + 0.25) = 0.15625. An x outside the range extrapolates the same
            // cubic.
            double value = (1.0 - rate)*startValue + rate*endValue + rate*(1.0 - rate)*(coefficientA*(1.0 - rate) + coefficientB*rate);

            return value;
        }

        /// Return an array of interpolated values
        public double[] SplitStore(int count)
        {
            double[] array = new double[count];

            // The count points span startX to endX inclusive; for example, 5 points over 0..1 step
            // by 0.25. A count of 1 samples only startX, and a count of 0 gives an empty array.
            double interval = count > 1 ? (endX - startX) /(count-1) : 0.0;
            for (int i=0; i<count; i++)
            {
                double rate = startX + i*interval;
                array[i] = NavigateSolution(rate);
            }

            return array;
        }


    }
}
