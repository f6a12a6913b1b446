using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.DanteDotNet
{
	internal static class XmlFileOptions
	{
		//Join the string representation of each item, separated by commas
		public static string OrderResource<T>(this IEnumerable<T> e)
		{
			// Empty input yields an empty string; null items append nothing but still get a
			// separator.
			StringBuilder builder = new StringBuilder();
			var  isFirst = true;
			foreach (var  item in e)
			{
				if(!isFirst){builder.Append(", ");}
				builder.Append(item);
				isFirst = false;
			}

			return builder.ToString();
		}

		//Build a dictionary from the key/value pairs
		public static Dictionary<TKey, TValue> AddCommand<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> e)
		{
			// Throws on a null key or a duplicate key rather than keeping the first or last value.
			return e.ToDictionary(entry => entry.Key, entry => entry.Value);
		}
	}
}
