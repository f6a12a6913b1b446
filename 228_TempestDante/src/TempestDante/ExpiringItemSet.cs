using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// This class is a set-like object that also offers the possibility of removing expired items.
	/// Each item is stored together with the tick count at which it was added.
	/// </summary>
	internal sealed class ExpiringItemSet<T>
	{
		/// <summary>
		/// Maps each item to the Environment.TickCount value at the time it was added.
		/// </summary>
		private readonly Dictionary<T, int> timestamps = new Dictionary<T, int>();

		/// <summary>
		/// Contains the expiration period, in <see cref="TimeSpan"/> form.
		/// </summary>
		public TimeSpan ExpirationPeriod
		{
			get { return TimeSpan.FromMilliseconds(this.expirationMilliseconds); }
			// Fractional milliseconds are cut off, e.g. 1.9 ms is stored as 1.
			set { this.expirationMilliseconds = (int)value.TotalMilliseconds; }
		}

		/// <summary>
		/// Contains the expiration period in milliseconds.
		/// </summary>
		private int expirationMilliseconds;

		/// <summary>
		/// Returns all elements, up to that point, that have expired.  The expired items will be removed before being returned.
		/// The items will expire once <see cref="ExpirationPeriod"/> has passed since they were added.
		/// </summary>
		public T[] ExpiredItems
		{
			get
			{
				// Take a copy of the base tick count, to establish a reference point that is the same across all tick count calculations
				// below.  This is necessary since the filtering algorithm is evaluating one element after another, and especially with
				// very small expiration times, we'd see elements flicker in and out of existence as the reference point progresses
				// through the eval-cycles below.
				var currentBasePointFromWhichToEvaluate = Environment.TickCount;

				T[] removedItems;

				lock (this.timestamps)
				{
					// Resolve all current elements that are expired, based on the expiration period.
					removedItems = this.timestamps.Where(entry => currentBasePointFromWhichToEvaluate - entry.Value > this.expirationMilliseconds).Select(kvp => kvp.Key).ToArray();

					// Of those elements, remove each element.
					foreach (var removedItem in removedItems)
					{
						this.timestamps.Remove(removedItem);
					}
				}

				return removedItems;
			}
		}

		/// <summary>
		/// This method can be used to add an object to the collection.
		/// </summary>
		/// <param name="element">The value of the object to add.</param>
		/// <returns>true if the object was added, false if it was already present.</returns>
		public bool Add(T element)
		{
			lock (this.timestamps)
			{
				// An item that is already present keeps its first timestamp; adding it again does
				// not restart its expiry.
				if (this.timestamps.ContainsKey(element)) return false;
				this.timestamps[element] = Environment.TickCount;
				return true;
			}
		}

		/// <summary>
		/// This method removes an item from the collection, if present.
		/// </summary>
		/// <param name="element">The value of the object to remove.</param>
		/// <returns>true if the object was found and removed, false if nothing with the given value exists.</returns>
		public bool Remove(T element)
		{
			lock (this.timestamps) return this.timestamps.Remove(element);
		}
	}
}
