/*
 * Copies the next count items of an enumerator into an array, where a private reader advances the
 * shared enumerator once per index, so slots past the end hold null.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
	public static partial class EnumeratorExtensions
	{
		public static T[] Take<T>(this IEnumerator<T> enumerator, int count)
			where T : class
		{
			EnumeratorReader<T> reader = new EnumeratorReader<T>();
			reader.Enumerator = enumerator;
			return (from v in Enumerable.Range(0, count)
					select reader.Next(v)).ToArray();
		}
		private sealed class EnumeratorReader<T>
			where T : class
		{
			public IEnumerator<T> Enumerator;
			public EnumeratorReader()
			{
			}

			/// <summary>
			/// The index is not read; order comes from ToArray evaluating the range sequentially.
			/// </summary>
			public T Next(int index)
			{
				if (!this.Enumerator.MoveNext())
				{
					return default(T);
				}
				return this.Enumerator.Current;
			}
		}
	}
}
