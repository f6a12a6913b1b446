/*
 * Holds an AssignerRegularity value and an integer as read-only event data, compared by value:
 * instances are equal when their runtime types match and both fields match.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Globalization;

namespace PRIRORA.DisplayUtils
{
	public class PathSpecifierEventArgs : EventArgs, IEquatable<PathSpecifierEventArgs>
	{
		private readonly AssignerRegularity nameToken;
		private readonly int reasonCount;

		public PathSpecifierEventArgs(AssignerRegularity regularity, int regular)
		{
			nameToken = regularity;
			reasonCount = regular;
		}

		public AssignerRegularity Regularity => nameToken;

		public int Regular => reasonCount;

		public bool Equals(PathSpecifierEventArgs other)
		{
			if (object.ReferenceEquals(other, null))
			{
				return false;
			}

			if (object.ReferenceEquals(this, other))
			{
				return true;
			}
			// The exact runtime-type check keeps a subclass instance from equaling a base
			// instance, so equality stays symmetric.
			if (other.GetType() != this.GetType())
			{
				return false;
			}
			return this.Regularity == other.Regularity && this.Regular == other.Regular;
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as PathSpecifierEventArgs);
		}

		public override int GetHashCode()
		{
			// Example: Regularity converting to 1 and Regular 3 give (1 << 16) ^ 3 = 65539.
			return System.Convert.ToInt32(Regularity, CultureInfo.InvariantCulture) << 16 ^ System.Convert.ToInt32(Regular, CultureInfo.InvariantCulture);
		}
	}
}
