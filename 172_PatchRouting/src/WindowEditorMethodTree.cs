using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PatchRouting
{
	internal static class WindowEditorMethodTree
	{
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("PatchRoutingCsvDataArrayExtension");

		/// <summary>
		/// Rows run from the line after the named header up to the line before the next header, or
		/// to the last row. A header on the last row gives firstRow past that row. With no
		/// match the result is false and both rows are 0.
		/// </summary>
		internal static bool FindSection(this CsvDataArray data, string sectionName, out ushort firstRow, out ushort lastRow)
		{
			bool found = false;
			firstRow = 0;
			lastRow = 0;
			for (ushort row = 0; row < data.NumRows; row++)
			{
				string[] cells = data.Data[row];
				if (!found)
				{
					if (ToolboxQueueMethodTree.IsSectionHeader(cells[0], sectionName))
					{
						// The row after the header; past the last row when the header is last.
						firstRow = (ushort)(row + 1);
						found = true;
					}
				}
				else if (ToolboxQueueMethodTree.IsSectionHeader(cells[0]))
				{
					// An empty section, with the next header right after, leaves lastRow below
					// firstRow, so no row is reported.
					lastRow = (ushort)(row - 1);
					break;
				}
				lastRow = row;
			}
			return found;
		}

		/// <summary>
		/// Copies each row so callers cannot change the source array; any failure, such as a bad
		/// range, logs and returns false.
		/// </summary>
		internal static bool ExtractRows(this CsvDataArray data, ushort firstRow, ushort lastRow, out string[][] rows)
		{
			rows = null;
			if (data.NumRows <= firstRow)
			{
				Log.TraceEvent(TraceEventType.Warning, 0, "No data in CSV Patch File");
				return false;
			}
			try
			{
				// lastRow below firstRow makes a negative size and drops into the catch.
				rows = new string[lastRow - firstRow + 1][];
				for (ushort row = firstRow; row <= lastRow; row = (ushort)(row + 1))
				{
					int length = data.Data[row].Length;
					rows[row - firstRow] = new string[length];
					Array.Copy(data.Data[row], 0, rows[row - firstRow], 0, length);
				}
			}
			catch
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Cannot extract CSV Patch Data");
				return false;
			}
			return true;
		}

		internal static IEnumerable<KeyValuePair<string, string>> ExtractSettings(this CsvDataArray data, ushort firstRow, ushort lastRow)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			for (ushort row = firstRow; row <= lastRow; row = (ushort)(row + 1))
			{
				string[] cells = data.Data[row];
				if (cells.Length >= 1)
				{
					// Only the first cell is read; "Key=Value" splits at '=', so a value with '='
					// in it is cut at the second one.
					string[] keyAndValue = cells[0].Split('=');
					if (keyAndValue.Length >= 2)
					{
						// A duplicate key throws, since Add does not overwrite.
						dictionary.Add(keyAndValue[0], keyAndValue[1]);
					}
				}
			}
			return dictionary;
		}
	}
}
