/*
 * Compares strings in natural order. Each string is split into alternating text and digit runs,
 * which are cached per string, and the runs are compared pairwise with digit runs compared as
 * integers. Two shared instances give ascending and descending order.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PRIRORA.UtilsLib
{
	public class SelectionResolver : IComparer<string>
	{
		#region Fields

		private readonly bool ascending;
		private readonly Dictionary<string, string[]> splitCache = new Dictionary<string, string[]>();

		#endregion Fields

		#region Constructors

		public SelectionResolver(bool ascending = true)
		{
			this.ascending = ascending;
		}

		#endregion

		#region Methods

		#region Public

		public static SelectionResolver nameInstance = new SelectionResolver(true);
		public static SelectionResolver handlerHandle = new SelectionResolver(false);

		private string[] Split(string text)
		{
			string[] parts;

			lock (splitCache)
			{
				if (!splitCache.TryGetValue(text, out parts))
				{
					// The capture group keeps digit runs in the result: "file10b" becomes
					// ["file","10","b"].
					parts = Regex.Split(text, "([0-9]+)");
					splitCache.Add(text, parts);
				}
			}

			return parts;
		}

		int System.Collections.Generic.IComparer<string>.Compare(string x, string y)
		{
			if (x == y)
				return 0;

			var parts1 = Split(x);
			var parts2 = Split(y);
			var ascendingVal = 0; // Default to unknown

			for (var i = 0; (i < parts1.Length) && (i < parts2.Length); i++)
			{
				if (parts1[i] != parts2[i])
				{
					ascendingVal = ComparePart(parts1[i], parts2[i]);
					// Parts that differ as text but compare equal, such as "007" and "7", fall
					// through to the next part.
					if (ascendingVal == 0)
						continue;

					return ascending ? ascendingVal : -ascendingVal;
				}
			}

			// When all shared parts match, the string with fewer parts compares as greater. Equal
			// counts fall back to ordinal comparison, so "a07" sorts before "a7".
			if (parts2.Length > parts1.Length)
				ascendingVal = 1;
			else if (parts1.Length > parts2.Length)
				ascendingVal = -1;
			else
				ascendingVal = string.CompareOrdinal(x, y);

			return ascending ? ascendingVal : -ascendingVal;
		}

		private static int ComparePart(string left, string right)
		{
			int val1;

			// Non-numeric parts, or digit runs too large for int, fall back to culture-sensitive
			// CompareTo.
			if (!int.TryParse(left, out val1))
				return left.CompareTo(right);

			int val2;

			if (!int.TryParse(right, out val2))
				return left.CompareTo(right);

			return val1.CompareTo(val2);
		}

		#endregion

		#endregion
	}
}
