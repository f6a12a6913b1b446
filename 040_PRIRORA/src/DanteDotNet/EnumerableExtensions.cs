using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace PRIRORA.DanteDotNet
{

	/// <summary>
	/// Provides extension methods for concatenating elements.
	/// </summary>
	internal static class EnumerableExtensions
	{

		#region Public Extension Methods

		/// <summary>
		/// Concatenates the items of a collection into a single string, separated by a comma and a space.
		/// </summary>
		/// <typeparam name="TItem">Type of the items.</typeparam>
		/// <param name="source"><see cref="IEnumerable{T}"/>.</param>
		/// <returns>The string form of each item in the collection, delimited by a comma and a space.</returns>
		public static string ToDelimitedString<TItem>(this IEnumerable<TItem> source)
		{
			StringBuilder output = new StringBuilder();

			// The separator goes before every item but the first, so no trailing ", " appears; an
			// empty source gives an empty string.
			bool isFirstItem = true;

			foreach (TItem item in source)
			{
				if (!isFirstItem)
				{
					// Example: items 1, 2, 3 produce "1, 2, 3".
					output.Append(", ");
				}

				// Append(object) writes nothing for a null item, so a null between two items
				// yields "a, , b".
				output.Append(item);

				isFirstItem = false;
			}

			return output.ToString();
		}

		/// <summary>
		/// Creates an <see cref="Dictionary{TKey,TValue}"/> from an <see cref="IEnumerable{T}"/> 
		/// of <see cref="KeyValuePair{TKey,TValue}"/> structures by using the keys and values of the pairs.
		/// </summary>
		/// <typeparam name="TKey">Type of the key.</typeparam>
		/// <typeparam name="TValue">Type of the value.</typeparam>
		/// <param name="source"><see cref="IEnumerable{T}"/> of <see cref="KeyValuePair{TKey,TValue}"/>.</param>
		/// <returns>
		/// An <see cref="IDictionary{TKey,TValue}"/> that contains the keys and values that are stored in the 
		/// <paramref name="source"/> parameter.
		/// </returns>
		/// <exception cref="System.ArgumentNullException">
		///		<para><paramref name="source"/> is null.</para>
		/// </exception>
		/// <exception cref="System.ArgumentException">
		///		<para><paramref name="source"/> contains one or more duplicate keys.</para>
		/// </exception>
		public static Dictionary<TKey, TValue> ToDictionary<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> source)
		{
			// Duplicate keys make Enumerable.ToDictionary throw ArgumentException; the key type's
			// default comparer decides what counts as a duplicate.
			return source.ToDictionary(item => item.Key, item => item.Value);
		}

		#endregion

	}

}
