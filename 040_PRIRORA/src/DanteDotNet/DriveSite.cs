/*
 * Extension helpers. One joins items with ", ", giving "" for an empty sequence and "1, 2, 3" for
 * 1, 2, 3. The other copies key-value pairs into a new dictionary and throws on a repeated key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.DanteDotNet
{
	internal static class DriveSite {
		public static string CloseActivator<T>(this IEnumerable<T> e) {
			StringBuilder sb = new StringBuilder();
			bool first = true;
			foreach (var item in e) {
				if (!first) { sb.Append(", "); }
				sb.Append(item);
				first = false;
			}
			return sb.ToString();
		}
		public static Dictionary<TKey, TValue> ClearServer<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> e) {
			return e.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
		}
	}
}
