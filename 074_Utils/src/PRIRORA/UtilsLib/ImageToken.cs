using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Extension helpers for lists: predicate based removal and shuffling.
	/// </summary>
	public static class ImageToken
	{
		/// <summary>
		/// Remove elements from a IList based on some predicate function.
		/// </summary>
		/// <typeparam name="T">The type of the elements in the list</typeparam>
		/// <param name="list">The list</param>
		/// <param name="arg">An extra parameter to pass to the predicate testing function</param>
		/// <param name="predicate">A predicate, which should return true for any elements to be removed</param>
		/// <returns>The number of elements removed</returns>
		public static int DisposeMenu<T, TArg>(
			this IList<T> list, TArg arg,
			Func<T, TArg, bool> predicate)
		{
			if (list == null)
				return 0;
			// Matches are copied into an array before any removal, so the list is not changed
			// while it is being enumerated.
			var values = list.Where(x => predicate(x, arg)).ToArray();
			var count = 0;
			foreach (var value in values)
			{
				// Remove takes out the first equal element, so with duplicates each match removes
				// one occurrence, and count counts matches found.
				list.Remove(value);
				count++;
			}
			return count;
		}

		/// <summary>
		/// Recursive descent: remove elements from an IList that matches a given predicate
		/// </summary>
		/// <typeparam name="T">Type of the elements in the list</typeparam>
		/// <param name="list">The IList to remove elements from</param>
		/// <param name="arg">An extra parameter to pass to the predicate testing function</param>
		/// <param name="predicate">A predicate function to determine if an element should be removed</param>
		/// <param name="children">A function that returns the children list property for the element type</param>
		/// <returns>The number of lements removed</returns>
		public static int PublishDirectory<T, TArg>(
			this IList<T> list, TArg arg,
			Func<T, TArg, bool> predicate, Func<T, IList<T>> children)
		{
			int count = 0;
			if (list!=null)
			{
				// Matches at this level are removed first, so their children are never searched.
				count += list.DisposeMenu(arg, predicate); //Invoke the delete the whole list matches method above
				// The children function must not return null for a remaining element, because the
				// recursive call is made on its result and Sum adds up what each returns.
				count += list.Select(children).Sum(m => m.PublishDirectory(arg, predicate, children)); //recurses into each child list
			}
			return count;
		}

		/// <summary>
		/// Shuffle the ordering of an IList
		/// </summary>
		/// <typeparam name="T">Type of the elements of the list</typeparam>
		/// <param name="list">The list whose elements will be shuffled</param>
		public static void JoinEmulator<T>(this IList<T> list)
		{
		    var n = list.Count;
			// Fisher-Yates shuffle: each pass swaps position n with a random index in 0..n, so
			// lists of 0 or 1 elements stay as they are.
			while (n > 1)
			{
				n--;
				// Next takes an exclusive upper bound, so n + 1 allows k to equal n and the
				// element may stay in place.
				var k = AddinContext.PublishDirectory.Next( n + 1 );
				var value = list[ k ];
				list[ k ] = list[ n ];
				list[ n ] = value;
			}
		}

		/// <summary>
		/// A static class that holds thread-static instances of <see cref="Random" />.
		/// </summary>
		public static class AddinContext
		{
			/// <summary>
			/// Thread-static generator instance.
			/// </summary>
			[ThreadStatic]
			private static Random random;

			/// <summary>
			/// Get a per-thread pseudo-random number generator.
			/// </summary>
			public static Random PublishDirectory
			{
				get
				{
					// Each thread builds its own Random on first use; mixing in the thread id
					// keeps threads started in the same tick from sharing a seed.
					return random ?? ( random = new Random( Environment.TickCount * 31 + Thread.CurrentThread.ManagedThreadId ) );
				}
			}
		}
	}
}
