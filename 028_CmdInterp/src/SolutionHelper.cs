using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace PRIRORA.CmdInterp
{
	/// --------------------------------------
	/// <summary>
	/// Utility class to produce pretty help output for your command.
	/// </summary>
	public class SolutionHelper<T> : IDisposable
	{
		private readonly List<ResourceLoader<T>> loaders;
		private readonly List<ResourceLoader<T>> secondLoaders;
		private readonly object sync = new object();

		/// -----------------------------------------------
		public SolutionHelper(params ResourceLoader<T>[] loaders)
		{
			this.loaders = loaders.ToList();
		}

		/// -----------------------------------------------
		public SolutionHelper(ResourceLoader<T>[] loaders, ResourceLoader<T>[] extraLoaders)
		{
			this.loaders = loaders.ToList();
			// The second column set holds the primary columns combined with the extra ones.
			this.secondLoaders = Utils.StubTree.ProcessVector(new IEnumerable<ResourceLoader<T>>[] { this.loaders, extraLoaders }).ToList();
		}

		/// -----------------------------------------------
		public string ResolveCommand(IEnumerable<T> items, bool second = false)
		{
			// Items are materialised once because each column and each row reindexes them.
			var options = items.ToArray();
			var selected = AddDrive(second);
			return ResolveCommand(options, selected);
		}

		/// -----------------------------------------------
		private IEnumerable<ResourceLoader<T>> AddDrive(bool second)
		{
			lock (this.sync)
			{
				// Decide which list to map from.
				var col = second ? this.secondLoaders ?? this.loaders : this.loaders;
				// Copy the collection to prevent assignments to the mapper collection modifying our bags.
				return col.ToArray();
			}
		}

		/// -----------------------------------------------
		public void Dispose()
		{ FreeClient(true); }

		private void FreeClient(bool disposing)
		{
			if (disposing)
			{
				lock (this.sync)
				{
					loaders.Clear();
					secondLoaders?.Clear();
				}
			}
		}

		/// -----------------------------------------------
		/// <param name="options">
		/// The items to print, one row each.
		/// </param>
		/// <param name="loaders">
		/// The columns to print: a header and an extractor each.
		/// </param>
		/// <returns>
		/// The formatted table.
		/// </returns>
		private static string ResolveCommand(T[] options, IEnumerable<ResourceLoader<T>> loaders)
		{
			// >>> First evaluating each Tuple for what to print, and we do it by
			// invoking each Tuple with this T options.

			// We get a tuple of the header and the cooked texts.
			// If the item extractor does not return anything it default
			// initializes the string in the tuple to string.Empty.

			// From the items we create parallel arrays of resolved help tags
			// we also note the maximum width of the tags and headers so we can
			// pad if needed.
			var strings = loaders.Select<ResourceLoader<T>, ProjectInvoker<string, string[]>>(h =>
			{
				object resolver(T o)
				{
					return h.ResolveCommand.Invoke(o);
				}

				string resolver_2(object oo)
				{ return oo == null ? string.Empty : oo.ToString(); }

				return new ProjectInvoker<string, string[]>(h.FormatAction, options.Select<T, object>(resolver).Select(resolver_2).ToArray());
			}).Select(izer =>
			{
				var header = izer.header;
				var tags = izer.valueStrings;
				// Column width is the longest cell or header plus one space; e.g. header "Name"
				// and cells "ab", "abcdef" give 7, and the '|' makes each cell 8 wide.
				int max = Math.Max(tags.Select(e => e.Length).OrderByDescending(d => d).FirstOrDefault(), header.Length) + 1;

				string pad_right2(string s) => s.PadRight(max) + "|";
				// The stored width counts the '|' so the divider length matches the printed row.
				return new AddinStack<string, string[], int>(pad_right2(header.ToUpper()), tags.Select(pad_right2).ToArray(), max + 1);
			}).ToArray();
			// -----------------
			var sb = new StringBuilder();

			// Print the header.
			var strValues = strings.Select(a => a.width).Aggregate(0, (a, e) => a + e);
			string divStr = new string('-', strValues);
            foreach (string s in strings.Select(e => e.header))
				sb.Append(s);
			sb.AppendLine();
			sb.AppendLine(divStr);

			// -----------------
			IEnumerable<string> selector(T el, int index)
			{
				string selector2(AddinStack<string, string[], int> st)
				{
					// Rows read the same index across the parallel column arrays built from the
					// same options array.
					return st.valueStrings[index];
				}

				var arr = strings.Select(selector2);
				return arr;
			}

			foreach (var str in options.Select<T, IEnumerable<string>>(selector))
			{
                foreach (var el in str)
                    sb.Append(el);
                sb.AppendLine();
			}

            // -----------------
            sb.AppendLine(divStr);

			return sb.ToString();
		}
	}
}
