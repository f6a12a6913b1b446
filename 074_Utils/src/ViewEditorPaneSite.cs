using System;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Cubic curve between two points with given slopes at its ends.
	/// </summary>
	public class ViewEditorPaneSite
	{
		private readonly double startX;
		private readonly double endX;
		private readonly double startY;
		private readonly double endY;
		private readonly double startSlope;
		private readonly double endSlope;
		private readonly double a;
		private readonly double b;

		/// <summary>
		/// Create a curve from (startX, startY) to (endX, endY)
		/// </summary>
		/// <param name="startX">x of the first point</param>
		/// <param name="endX">x of the last point</param>
		/// <param name="startY">y of the first point</param>
		/// <param name="endY">y of the last point</param>
		/// <param name="startSlope">slope at the first point</param>
		/// <param name="endSlope">slope at the last point</param>
		public ViewEditorPaneSite(double startX, double endX, double startY, double endY, double startSlope, double endSlope)
		{
			this.startX = startX;
			this.endX = endX;
			this.startY = startY;
			this.endY = endY;
			this.startSlope = startSlope;
			this.endSlope = endSlope;
			// Example: from (0,0) to (1,1) with both slopes 1, a = 1*1 - 1 = 0 and b = -1*1 + 1 =
			// 0, so the curve is the straight line y = x.
			a = this.startSlope * (this.endX - this.startX) - (this.endY - this.startY);
			b = -this.endSlope * (this.endX - this.startX) + (this.endY - this.startY);
		}
		/// <summary>
		/// Fit x*
		/// </summary>
		/// <param name="x"></param>
		/// <returns></returns>
		public double AttachContext(double x)
		{
			// t is 0 at startX and 1 at endX. An x outside that range extrapolates. Equal end x
			// values give infinity or NaN.
			double trialValue = (x - startX) / (endX - startX);

			// At t = 0 this is startY and at t = 1 it is endY, whatever a and b are.
			double value = (1 - trialValue) * startY + trialValue * endY + trialValue * (1 - trialValue) * (a * (1 - trialValue) + b * trialValue);

			return value;
		}

		/// <summary>
		/// Generate a set of uniformly spaced x and y values over a spline curve                       
		/// </summary>
		/// <param name="count">Array size</param>
		/// <returns>Array of y values</returns>                                               
		public double[] CloseConfig(int count)
		{
			// With count 1 the step is 0 and the single x is startX. For example, count 5 over 0..1
			// samples x = 0, 0.25, 0.5, 0.75, 1.
			var values = new double[count];
			// Calculate points on curve
			double step = count > 1 ? (endX - startX) / (count - 1) : 0.0;
			for (int i = 0; i < count; i++)
			{
				double x = startX + i * step; // x values
				values[i] = AttachContext(x); // Normalized y values
			}
			return values;
		}
	}
}
