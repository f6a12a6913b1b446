/*
 * Holds an immutable pair of column and row spans for a display item, compared and hashed by
 * value. Default gives a 1 x 1 item, but default(SpanDisplayItem) leaves both spans at 0 because a
 * struct's zero form skips the constructor.
 */
using System.Text;

namespace PRIRORA.NetworkTypes.MeterBridgeConfig
{
	/// <summary>
	/// Defines a display item which is capabale of
	/// spanning multiple columns and rows.
	/// </summary>
	public struct SpanDisplayItem
		: System.IEquatable<SpanDisplayItem>
	{
		public const int DefaultColumnSpan = 1;
		public const int DefaultRowSpan = 1;

		public SpanDisplayItem(int columnSpan = DefaultColumnSpan, int rowSpan = DefaultRowSpan)
		{
			ColumnSpan = columnSpan;
			RowSpan = rowSpan;
		}

		public static SpanDisplayItem Default { get; } = new SpanDisplayItem(DefaultColumnSpan, DefaultRowSpan);
		public int ColumnSpan { get; }
		public int RowSpan { get; }


		/// <summary>
		/// Column span comes first, so an item 2 columns wide and 3 rows high prints "2 x 3".
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder();
			return sb.Append(ColumnSpan)
					 .Append(" x ")
					 .Append(RowSpan)
					 .ToString();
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
			if (obj == null)
				return false;

			// The pattern match turns a boxed value of any other type into false instead of
			// throwing.
			if (obj is SpanDisplayItem other)
				return Equals(other);

			return false;
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// ColumnSpan and RowSpan are mixed in at different stages, so 2 x 3 and 3 x 2
				// normally hash differently.
				int hash = -1321314166;
				hash = hash * -1521134295 + ColumnSpan.GetHashCode();
				hash = hash * -1521134295 + RowSpan.GetHashCode();
				return hash;
			}
		}
	}
}
