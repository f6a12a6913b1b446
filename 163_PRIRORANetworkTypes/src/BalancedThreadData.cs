/*
 * Holds one thread's share of balanced work: a thread number, its total load and the
 * BalancedThreadItem entries placed on it, with equality, hashing and a deep copy. Clone copies
 * each item through BalancedThreadItem.Clone, so changing the clone's items leaves the source
 * untouched.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.NetworkTypes
{
	public class BalancedThreadData : ICloneable
	{
		public uint Thread { get; set; }
		public List<BalancedThreadItem> Items;
		public Single TotalLoad { get; set; }


		protected bool Equals(BalancedThreadData other)
		{
			// Items goes through object.Equals, which for a List compares instances, so two
			// objects holding separate lists with matching items are not equal.
			return object.Equals(Items, other.Items) && Thread == other.Thread && TotalLoad.Equals(other.TotalLoad);
		}

		public override bool Equals(object other)
		{
			if (ReferenceEquals(null, other)) return false;
			if (ReferenceEquals(this, other)) return true;
			if (other.GetType() != GetType()) return false;
			return Equals((BalancedThreadData)other);
		}
		public Object Clone()
		{
			var c = new BalancedThreadData
						{
							Thread = Thread,
							TotalLoad = TotalLoad
						};

			// Capacity is preset to the source count; Items must be non-null here, while
			// GetHashCode accepts null.
			var cloneItems = new List<BalancedThreadItem>(Items.Count);
			Items.ForEach(item => cloneItems.Add((BalancedThreadItem)item.Clone()));

			c.Items = cloneItems;
			return c;
		}
		public override int GetHashCode()
		{
			unchecked
			{
				int hashCode = Items != null ? Items.GetHashCode() : 0;
				// Each step multiplies by 397 and XORs in the next field; unchecked lets the
				// product wrap instead of throwing.
				hashCode = (hashCode * 397) ^ (int) Thread;
				hashCode = (hashCode * 397) ^ TotalLoad.GetHashCode();
				return hashCode;
			}
		}
	}
}
