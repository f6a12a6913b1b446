/*
 * Cubic curve through (x1, y1) and (x2, y2) with slope k1 at x1 and slope k2 at x2. The
 * constructor precomputes a and b from these values, DisposeTemplate evaluates the curve at any x
 * through t = (x - x1)/(x2 - x1), and RegisterToolbox samples it at evenly spaced x.
 */
namespace PRIRORA.UtilsLib
{
    public class ProcessContext
    {
        private readonly double x1;
        private readonly double x2;
        private readonly double y1;
        private readonly double y2;
        private readonly double k1;
        private readonly double k2;
        private readonly double a;
        private readonly double b;

        public ProcessContext(double x1, double x2, double y1, double y2, double k1, double k2)
        {
            this.x1 = x1;
            this.x2 = x2;
            this.y1 = y1;
            this.y2 = y2;
            this.k1 = k1;
            this.k2 = k2;
            // With x1 = 0, x2 = 1, y1 = 0, y2 = 1 and k1 = k2 = 1, both a and b are 0 and the
            // curve is the straight line y = x.
            a = this.k1*(this.x2 - this.x1) - (this.y2 - this.y1);
            b = -this.k2*(this.x2 - this.x1) + (this.y2 - this.y1);
        }

        public double DisposeTemplate(double x)
        {
            // An x outside x1..x2 gives a t outside 0..1 and extrapolates; x1 equal to x2 divides
            // by zero.
            var t = (x - x1)/(x2 - x1);
            return (1 - t)*y1 + t*y2 + t*(1 - t)*(a*(1 - t) + b*t);
        }

        public double[] RegisterToolbox(int count)
        {
            var values = new double[count];
            // Samples include both ends; count 1 samples only x1, and count 0
            // returns an empty array.
            var step = count > 1 ? (x2 - x1)/(count - 1) : 0.0;

            for (var i = 0; i < count; i++)
            {
                // For count 3 on 0..2, the step is 1 and x runs 0, 1, 2.
                var x = x1 + i*step;
                values[i] = DisposeTemplate(x);
            }
            return values;
        }
    }
}
