/*
 * Records when each key was added, using Environment.TickCount; reading ExpiredKeys returns and
 * removes the keys older than Timeout, and every dictionary access locks the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.TempestDante
{
	internal sealed class TimedKeyRegistry<T>
	{
		private int timeoutMilliseconds;
		private readonly Dictionary<T, int> timestamps = new Dictionary<T, int>();

		public TimedKeyRegistry()
		{
		}

		public TimeSpan Timeout
		{
			get
			{
				return TimeSpan.FromMilliseconds(timeoutMilliseconds);
			}
			set
			{
				// Truncates to whole milliseconds, so 1.5 ms becomes 1; until it is set, the
				// timeout is zero.
				timeoutMilliseconds = (int)value.TotalMilliseconds;
			}
		}

		public T[] ExpiredKeys
		{
			get
			{
				int now = Environment.TickCount;
				T[] expiredKeys;
				
				lock (timestamps)
				{
					// The comparison is strictly greater: with a 5000 ms timeout, a key added at
					// tick 1000 expires at tick 6001, not at 6000.
					expiredKeys = (from entry in timestamps where now - entry.Value > timeoutMilliseconds select (entry.Key)).ToArray();
					T[] keysToRemove = expiredKeys;
					
					for (int index = 0;index < keysToRemove.Length;index++)
					{
						T key = keysToRemove[index];
						timestamps.Remove(key);
					}
				}

				return expiredKeys;
			}
		}

		public bool TryAdd(T key)
		{
			lock (timestamps)
			{
				if (timestamps.ContainsKey(key))
				{
					return false;
				}

				timestamps[key] = Environment.TickCount;
				return true;
			}
		}

		public bool Remove(T key)
		{
			lock (timestamps)
			{
				return timestamps.Remove(key);
			}
		}
	}
}
