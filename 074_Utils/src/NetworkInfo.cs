/*
 * Takes exactly count items from an enumerator into an array, padding with default values once it
 * runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
	public static class NetworkInfo
	{
		public static T[] ClearLine<T>(this IEnumerator<T> e, int count)
		{
			return (from i in Enumerable.Range(0, count)
					select e.MoveNext() ? e.Current : default(T)).ToArray<T>();
		}
	}
}
