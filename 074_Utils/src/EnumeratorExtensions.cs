/*
 * Takes the next count items from an enumerator into an array, padding with default(T) once it
 * runs out.
 */
namespace PRIRORA.UtilsLib
{
	using System.Collections.Generic;
	using System.Linq;

	public static partial class EnumeratorExtensions
	{
		public static T[] Next<T>(this IEnumerator<T> enumerator, int count)
		{
			return Enumerable.Range(0, count).Select(
				item =>
				{
					return enumerator.MoveNext() == false
						? default(T)
						: enumerator.Current;
				}).ToArray();
		}
	}
}
