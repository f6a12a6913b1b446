/*
 * Immutable pair of column and row spans with value equality, operators and a text form; Default
 * and the constructor defaults are 1 x 1.
 */
using System;
using System.Text;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
	public struct SpanDisplayItem : IEquatable<SpanDisplayItem>
	{
		public const int DefaultColumnSpan = 1;
		public const int DefaultRowSpan = 1;

		/// <summary>
		/// default(SpanDisplayItem) is 0 x 0, not this value, because a struct default skips the
		/// constructor.
		/// </summary>
		public static SpanDisplayItem Default { get; } = new SpanDisplayItem(
			DefaultColumnSpan,
			DefaultRowSpan);

		public int ColumnSpan { get; }
		public int RowSpan { get; }

		/// <summary>
		/// Column span comes first here, while the slot config constructors take row span first.
		/// </summary>
		public SpanDisplayItem(int columnSpan = DefaultColumnSpan, int rowSpan = DefaultRowSpan)
		{
			ColumnSpan = columnSpan;
			RowSpan = rowSpan;
		}

		public override string ToString()
		{
			var sb = new StringBuilder();
			// Prints the column span first, e.g. 2 x 3 for two columns and three rows.
			return sb.Append(ColumnSpan).Append(" x ").Append(RowSpan).ToString();
		}

		public static bool operator ==(SpanDisplayItem left, SpanDisplayItem right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(SpanDisplayItem left, SpanDisplayItem right)
		{
			return !(left == right);
		}

		public bool Equals(SpanDisplayItem other)
		{
			return other.ColumnSpan == ColumnSpan && other.RowSpan == RowSpan;
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;

			return obj is SpanDisplayItem sdi && Equals(sdi);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				var hashCode = -1321314166;
				hashCode = hashCode * -1521134295 + ColumnSpan.GetHashCode();
				hashCode = hashCode * -1521134295 + RowSpan.GetHashCode();
				return hashCode;
			}
		}
	}
}
