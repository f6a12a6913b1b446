/*
 * Reads sections out of a parsed CSV array. A row whose first cell is a markup such as
 * "[PatchData]" starts a section, which runs up to the next markup or the end of the data.
 * TryFindSection locates the row range. Callers then pass that range to TryExtractRows for a
 * copied block, or to GetKeyValuePairs for "key=value" cells.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace RecallableRouting
{
	static class CsvDataArrayExtension
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("RecallableRoutingCsvDataArrayExtension");

		/// <summary>
		/// Example with the exporter's layout: "[Information]" on row 0, five key rows, an empty
		/// row 6 and "[PatchData]" on row 7 give Information as rows 1 to 6, and PatchData runs
		/// from row 8 to the last row. When the name is not found, the result is false with
		/// firstRow 0 and lastRow the last row.
		/// </summary>
		internal static bool TryFindSection(this CsvDataArray csvData, string sectionName, out ushort firstRow, out ushort lastRow)
		{
			bool matchDetected = false;
			firstRow = 0;
			lastRow = 0;

			for (ushort row = 0; row < csvData.NumRows; row++)
			{
				string[] data = csvData.Data[row];

				if (!matchDetected)
				{
					if (CsvFileHeader.IsMarkup(data[0], sectionName))
					{
						// A markup on the last row gives firstRow past the data, so the section is
						// empty.
						firstRow = (ushort)(row + 1);
						matchDetected = true;
					}
				}
				else
				{
					if (CsvFileHeader.IsMarkup(data[0]))
					{
						// lastRow falls below firstRow when the next markup comes straight after
						// this one, which marks an empty section.
						lastRow = (ushort)(row - 1);
						break;
					}
				}

				lastRow = row;
			}

			return matchDetected;
		}

		internal static bool TryExtractRows(this CsvDataArray csvData, ushort firstRow, ushort lastRow, out string[][] rows)
		{
			rows = null;

			// A markup on the last row gives a firstRow equal to NumRows, which ends here with
			// false.
			if (csvData.NumRows <= firstRow)
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "No data in CSV Patch File");
				return false;
			}

			// Any exception while copying, such as a lastRow past the data, is turned into a false
			// result.
			try
			{
				// Include the HEADING 
				rows = new string[lastRow - firstRow + 1][];

				// copy source.Data[i] to the destination
				for (ushort i = firstRow; i <= lastRow; i++)
				{
					int size = csvData.Data[i].Length;
					rows[i - firstRow] = new string[size];
					Array.Copy(csvData.Data[i], 0, rows[i - firstRow], 0, size);
				}
			}
			catch
			{
				trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot extract CSV Patch Data");
				return false;
			}

			return true;
		}

		internal static IEnumerable<KeyValuePair<string, string>> GetKeyValuePairs( this CsvDataArray csvData, ushort firstRow, ushort lastRow )
		{
			var result = new Dictionary<string, string>();
			for (ushort row = (UInt16)firstRow; row <= lastRow; row++)
			{
				string[] data = csvData.Data[row];
				if (data.Length >= 1)
				{
					// Only the first cell is read, and the value is only the text between the
					// first and second '=', so "a=b=c" gives key a and value b. A cell with no
					// '=', such as the empty separator row, is skipped.
					string[] seg = data[0].Split( '=' );
					if ( seg.Length >= 2 )
					{
						// Dictionary.Add throws ArgumentException on a repeated key.
						result.Add( seg[0], seg[1] );
					}
				}
			}

			return result;
		}
	}
}
