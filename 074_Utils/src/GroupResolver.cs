using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Equality within an absolute tolerance; strictly less than, so a tolerance of 0 matches
	/// nothing.
	/// </summary>
	public class GroupResolver : IEqualityComparer<double>
	{
		public GroupResolver(double tolerance)
		{
			this.tolerance = tolerance;
		}

		public bool Equals(double x, double y)
		{
			return Math.Abs(x - y) < tolerance;
		}

		/// <summary>
		/// All values share one hash code, so hashed collections rely on Equals to group
		/// them.
		/// </summary>
		public int GetHashCode(double obj)
		{
			return 0;
		}
		private readonly double tolerance;
	}
}
