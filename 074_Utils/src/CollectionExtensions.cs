/*
 * Appends every item of a sequence to a collection by calling Add once per item.
 */
namespace PRIRORA.UtilsLib
{
	using System.Collections.Generic;

	public static class CollectionExtensions
	{
		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			foreach (var item in items)
				collection.Add(item);
		}
	}
}
