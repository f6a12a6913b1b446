/*
 * Evaluates a cubic curve that runs from (x0, y0) to (x1, y1), with slope k0 at x0 and slope k1 at
 * x1. SortForm samples that curve at evenly spaced x values.
 */
namespace PRIRORA.UtilsLib
{
    public class AspectTable
    {
        private readonly double x0;
        private readonly double x1;
        private readonly double y0;
        private readonly double y1;
        private readonly double k0;
        private readonly double k1;

        private readonly double a;
        private readonly double b;

        public AspectTable(double x0, double x1, double y0, double y1, double k0, double k1)
        {
            this.x0 = x0;
            this.x1 = x1;
            this.y0 = y0;
            this.y1 = y1;
            this.k0 = k0;
            this.k1 = k1;

            // a and b bend the straight chord so the end slopes become k0 and k1. When both slopes
            // equal (y1 - y0)/(x1 - x0), a and b are zero and the curve is the chord.
            this.a = this.k0 * (this.x1 - this.x0) - (this.y1 - this.y0);
            this.b = -this.k1 * (this.x1-this.x0) + (this.y1-this.y0);
        }

        public double ExitMethod(double x)
        {
            // t is 0 at x0 and 1 at x1. An x outside that range extrapolates the cubic.
            var t = (x - this.x0) / (x1 - this.x0);
            return ((1d - t)*y0) + (t*y1) + (t*(1d-t)*((a*(1d-t)) + (b*t)));
        }

        public double[] SortForm(int count)
        {
            // A count of 0 returns an empty array.
            var sampledCurve = new double[count];
            // Samples include both end points; a count of 1 samples only x0.
            var step = count > 1 ? (x1 - this.x0) / (count - 1) : 0.0;
            for (var i = 0; i < count; i++)
            {
                var value = this.x0 + (i * step);
                sampledCurve[i] = ExitMethod(value);
            }
            return sampledCurve;
        }
    }
}
