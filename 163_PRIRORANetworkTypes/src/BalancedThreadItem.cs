/*
 * Describes one piece of work on a balanced thread: the compute entry by number and name, a count,
 * and its start and end times. Equality covers all five properties and GetHashCode mixes the same
 * five, so equal items hash alike.
 */
using System;

namespace PRIRORA.NetworkTypes
{
	public class BalancedThreadItem : ICloneable
	{
		public uint Compute { get; set; }
		public string ComputeName { get; set; }
		public uint Num { get; set; }
		public Single StartTime { get; set; }
		public Single EndTime { get; set; }

		protected bool Equals(BalancedThreadItem other)
		{
			// Single.Equals counts two NaN times as equal, unlike ==.
			return Compute == other.Compute && string.Equals(ComputeName, other.ComputeName) && Num == other.Num && StartTime.Equals(other.StartTime) && EndTime.Equals(other.EndTime);
		}

		public override bool Equals(object other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			if (other.GetType() != GetType()) return false;
			return Equals((BalancedThreadItem)other);
		}
		public Object Clone()
		{
			// ComputeName is a string and every other member is a value type, so this memberwise
			// copy is already a full copy.
			var c = new BalancedThreadItem
						{
							Compute = Compute,
							ComputeName = ComputeName,
							Num = Num,
							StartTime = StartTime,
							EndTime = EndTime,
						};
			return c;
		}
		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = (int)Compute;
				// A null name adds 0, so items with no name still hash.
				hashCode = (hashCode * 397) ^ (ComputeName != null ? ComputeName.GetHashCode() : 0);
				hashCode = (hashCode * 397) ^ (int) Num;
				hashCode = (hashCode * 397) ^ StartTime.GetHashCode();
				hashCode = (hashCode * 397) ^ EndTime.GetHashCode();
				return hashCode;
			}
		}
	}
}
