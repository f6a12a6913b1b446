/*
 * Extension method that appends every item of newItems to collection in enumeration order, after
 * first passing each argument's non-null test and its text to DirectoryLayout.CloneServer.
 */
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
	public static class MenuEventArgs
	{
		public static void ClearLine<T>(this ICollection<T> collection, IEnumerable<T> newItems)
		{
			DirectoryLayout.CloneServer(collection != null, "collection != null");
			DirectoryLayout.CloneServer(newItems != null, "newItems != null");
			foreach(T item in newItems) {
				collection.Add(item);
			}
		}
	}
}
