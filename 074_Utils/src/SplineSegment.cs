/*
 * Evaluates one cubic segment between two points with given end slopes k1 and k2. The constructor
 * computes its shape coefficients once, and Sample evaluates the curve at evenly spaced x.
 */
namespace PRIRORA.UtilsLib {
	public class SplineSegment {
		private readonly double x1;

		private readonly double x2;

		private readonly double y1;
		private readonly double y2;
		private readonly double k1;
		private readonly double k2;
		private readonly double a;
		private readonly double b;

		public SplineSegment(
			double x1, double x2, double y1,
			double y2, double k1, double k2) {
			this.x1 = x1;
			this.x2 = x2;
			this.y1 = y1;
			this.y2 = y2;
			this.k1 = k1;
			this.k2 = k2;
			// Worked example: with x from 0 to 2, y from 0 to 2 and both slopes 1, a and b are 0,
			// so the curve is a straight line and Interpolate(1) gives 1.
			a = this.k1*(this.x2 - this.x1) -
			                  (this.y2 - this.y1);
			b = -this.k2*(this.x2 - this.x1) +
			              (this.y2 - this.y1);
		}

		public double Interpolate(double x) {
			// An x outside x1..x2 extrapolates the cubic; equal x1 and x2 make d infinite or NaN.
			double d =
				(x - x1)/(x2 - x1);
			double value =
				(1.0 - d)*y1 + d*y2 +
				d*(1.0 - d)*(a*(1.0 - d) + b*d);
			return value;
		}

		/// <summary>
		/// count 1 samples only x1. Samples are evenly spaced and include both ends, so count 3
		/// over x 0..10 samples at 0, 5 and 10.
		/// </summary>
		public double[] Sample(int count) {
			var buffer = new double[count];
			double distance = count > 1 ?
				(x2 - x1)/(count - 1) : 0.0;
			for (var index = 0; index < count; index++) {
				double curveX = x1 + index*distance;
				buffer[index] = Interpolate(curveX);
			}
			return buffer;
		}
	}
}
