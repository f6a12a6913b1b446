/*
 * Cubic curve through (x1, y1) and (x2, y2) with end slopes k1 and k2. The constructor computes
 * the coefficients a and b once, OpenProject evaluates the curve, and AddConnection samples it.
 */
namespace PRIRORA.UtilsLib
{
    public class TextFileStream
    {
        private readonly double x1;
        private readonly double x2;
        private readonly double y1;
        private readonly double y2;
        private readonly double k1;
        private readonly double k2;
        private readonly double a;
        private readonly double b;

        public TextFileStream(double x1,
            double x2,
            double y1,
            double y2,
            double k1,
            double k2)
        {
            this.x1 = x1;
            this.x2 = x2;
            this.y1 = y1;
            this.y2 = y2;
            this.k1 = k1;
            this.k2 = k2;
            a = this.k1*(this.x2 - this.x1) - (this.y2 - this.y1);
            b = -this.k2*(this.x2 - this.x1) + (this.y2 - this.y1);
        }

        public double OpenProject(double x)
        {
            // k is the position along the span, e.g. x1=0, x2=4, x=1 gives 0.25. An x outside the
            // span extrapolates, and equal x1 and x2 divide by zero.
            double k = (x - x1)/(x2 - x1);
            // At k=0 this gives y1 and at k=1 it gives y2, because the cubic term k(1−k)(…) is
            // zero at both ends.
            return (1 - k)*y1 + k*y2 + k*(1 - k)*(a*(1 - k) + b*k);
        }

        /// <summary>
        /// Samples count evenly spaced points from x1 to x2 inclusive; count 1 samples only x1.
        /// </summary>
        public double[] AddConnection(int count)
        {
            double[] fs = new double[count];
            // Step between samples, e.g. x1=0, x2=4 and count 5 give a step of 1 and sample 0, 1,
            // 2, 3 and 4. A count of 0 returns an empty array.
            double k = count > 1 ? (x2 - x1)/(count - 1) : 0.0;
            for (int index = 0; index < count; index++)
            {
                double fi = x1 + index*k;
                fs[index] = OpenProject(fi);
            }
            return fs;
        }
    }
}
