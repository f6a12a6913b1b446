/*
 * Evaluates a cubic curve that passes through (x1, y1) and (x2, y2), with slope k1 at x1 and slope
 * k2 at x2, and samples it at evenly spaced points.
 */
namespace PRIRORA.UtilsLib
{
    public class ActionManager
    {
        private readonly double x1;
        private readonly double x2;
        private readonly double y1;
        private readonly double y2;
        private readonly double k1;
        private readonly double k2;
        private readonly double a;
        private readonly double b;
        public ActionManager(double x1, double x2, double y1, double y2, double k1, double k2)
        {
            this.x1 = x1;
            this.x2 = x2;
            this.y1 = y1;
            this.y2 = y2;
            this.k1 = k1;
            this.k2 = k2;
            // a and b fold the end slopes into the curve's correction term, so SelectDomain does
            // no slope arithmetic per call; x1 and x2 must differ.
            a = this.k1 * (this.x2 - this.x1) - (this.y2 - this.y1);
            b = -this.k2 * (this.x2 - this.x1) + (this.y2 - this.y1);
        }

        public double SelectDomain(double x)
        {
            double t = (x - x1) / (x2 - x1);
            // With x1 = 0, x2 = 2, y1 = 0, y2 = 2 and both slopes 1, a and b are 0, the curve is a
            // straight line, and x = 1 gives 1.
            return (1 - t) * y1 + t * y2 + t * (1 - t) * (a * (1 - t) + b * t);
        }

        public double[] TestNetwork(int count)
        {
            var values = new double[count];
            // With count 1 the step is 0 and the single sample is at x1; otherwise the samples
            // include both endpoints.
            double step = count > 1 ? (x2 - x1) / (count - 1) : 0.0;
            for (int i = 0; i < count; i++) {
                double x = x1 + i * step;
                values[i] = SelectDomain(x);
            }

            return values;
        }
    }
}
