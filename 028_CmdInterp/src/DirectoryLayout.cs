/*
 * Renders rows of T as a fixed-width text table, each ToolboxConverter supplying a column header
 * and a per-row value selector. Every column is padded to its widest cell, and the headers, a dash
 * separator, the rows and a closing separator are written in that order. The public SplitStore
 * picks the base columns, or the extended set when asked, as an array copied under syncRoot.
 * Dispose clears both lists under the same lock, so a render that has already taken its copy is
 * unaffected.
 */
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.CmdInterp
{
	public class DirectoryLayout<T> : IDisposable
	{
		readonly object syncRoot = new object(); // Create a private object (for safety when using a shared object), make sure it's thread-safe using lock
		readonly List<ToolboxConverter<T>> columns;
		readonly List<ToolboxConverter<T>> allColumns;

		public DirectoryLayout(params ToolboxConverter<T>[] columns)
		{
			this.columns = columns.ToList();
		}

		public DirectoryLayout(ToolboxConverter<T>[] columns, ToolboxConverter<T>[] extraColumns)
		{
			this.columns = columns.ToList();
			// allColumns is only set by this constructor, so with the params constructor it stays
			// null.
			allColumns = FileTypeStubLoader.ConnectWindow(new IEnumerable<ToolboxConverter<T>>[] { this.columns, extraColumns }).ToList();
		}

		static string SplitStore(T[] rows, IEnumerable<ToolboxConverter<T>> columns)
		{
			StringBuilder builder = new StringBuilder();

			// Each column becomes a header plus one string per row, in row order; a null value
			// becomes an empty cell, anything else its ToString.
			PartitionLayout<string, string[], int>[] layouts = columns.Select(column => new ResourceSettings<string, string[]>(column.DetachBookmark, rows.Select(row => column.JoinAspect(row)).Select(value => value == null ? string.Empty : value.ToString()).ToArray())).Select(CreateColumn).ToArray();
			string separator = new string('-', layouts.Select(layout => layout.width).Aggregate(0, (total, width) => total + width));

			foreach (string header in layouts.Select(layout => layout.header))
			{
				builder.Append(header);
			}

			builder.AppendLine();
			builder.AppendLine(separator);

			// The row index picks the matching cell from each column's valueStrings, which works
			// because every column was built from the same rows array.
			foreach (IEnumerable<string> cells in rows.Select((row, index) => layouts.Select(layout => layout.valueStrings[index])))
			{
				foreach (string cell in cells)
				{
					builder.Append(cell);
				}
				builder.AppendLine();
			}
			builder.AppendLine(separator);

			return builder.ToString();
		}

		public string SplitStore(IEnumerable<T> rows, bool extended = false)
		{
			return SplitStore(rows.ToArray(), GetColumns(extended));
		}

		private IEnumerable<ToolboxConverter<T>> GetColumns(bool extended)
		{
			IEnumerable<ToolboxConverter<T>> result;

			lock (syncRoot)
			{
				List<ToolboxConverter<T>> selected;
				if (!extended)
				{
					selected = columns;
				}
				else
				{
					// Without extra columns, the extended view falls back to the base columns.
					selected = allColumns ?? columns;
				}

				result = selected.ToArray();
			}
			return result;
		}

		public void Dispose() => Dispose(true);

		void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (syncRoot)
				{
					columns.Clear();
					if (allColumns != null)
					{
						allColumns.Clear();
					}
				}
			}
		}

		private static PartitionLayout<string, string[], int> CreateColumn(ResourceSettings<string, string[]> column)
		{
			// With no rows, FirstOrDefault yields 0 and the header alone sets the width.
			int longest = column.valueStrings.Select(value => value.Length).OrderByDescending(length => length).FirstOrDefault();
			int width = Math.Max(longest, column.header.Length) + 1; //Add 1 for the '|'
			System.Func<string, string> pad = text => text.PadRight(width) + "|";

			// Example: header "Name" with values "ab" and "abcdef" gives width 7, so each cell is
			// padded to 7 and ends with '|', making 8 characters, the width added to the
			// separator.
			return new PartitionLayout<string, string[], int>(pad(column.header.ToUpper()), column.valueStrings.Select(pad).ToArray(), width + 1);
		}
	}
}
