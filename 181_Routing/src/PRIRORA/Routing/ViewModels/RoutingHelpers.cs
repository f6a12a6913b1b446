using System.Collections.Generic;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.Routing.ViewModels
{
	public static class RoutingHelpers
	{
		public static string ShortenDisplayString(this string input, int characters)
		{
			PriroraAssert.Assert(input != null);

			// Keeps characters - 4 leading characters, an ellipsis and the tail from the last
			// space. With 30 on a 40-character string whose last space is at index 34, this gives
			// 26 + 1 + 6 characters. Without a space there is no tail.
			int lastSpace = input.LastIndexOf(' ');
			return input.Length > characters ? input.Substring(0, characters - 4) + "…" + (lastSpace < 0 ? string.Empty : input.Substring(lastSpace)) : input;
		}

		public static string EnsureUniqueWithinCollection(string item, ICollection<string> collection)
		{
			PriroraAssert.Assert(item != null);
			PriroraAssert.Assert(collection != null);

			int uniquenessIndex = 0;
			string label = string.Copy(item);
			// Uniqueness is checked on the shortened form, so labels that differ only beyond 30
			// characters still get a suffix like "(1)".
			while (collection.Contains(label.ShortenDisplayString(30)))
			{
				label = new StringBuilder(item).Append("(").Append(++uniquenessIndex).Append(")").ToString();
			}

			return label;
		}

		public static string RemoveTrailingSpaces(string label)
		{
			PriroraAssert.Assert(label != null);

			if (label.EndsWith(" "))
			{
				label = label.TrimEnd(' ');
			}

			return label;
		}
	}
}
