/*
 * Converts routes to and from six-cell CSV rows. ToRows emits the header row, then one row per
 * route. FromRows skips rows equal to the header, rebuilds a route from each six-cell row, and
 * logs and drops rows of other lengths. Routes read back always carry a source, even when its
 * cells are empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.PatchRouting;
using PRIRORA.Severity;

namespace PatchRouting
{
	internal class IconConverterMethodTree : IVersioned
	{
		public Version Version => new Version(1, 0, 0, 0);

		private static readonly SeverityTraceSource Log = new SeverityTraceSource("RouteDataReaderWriter");

		private static readonly string[] HeaderRow = new string[6] { "Ch #", "Ch Leg", "Ch Name", "Input A Device", "Input A Route", "Device Type" };

		private static readonly int ColumnCount = HeaderRow.Length;

		/// <summary>
		/// A missing source gives three empty cells, which keeps six columns in HeaderRow's order.
		/// </summary>
		private static IEnumerable<string> ToRow(ClientQueueMethodTree route)
		{
			return new string[6]
			{
				route.Destination.Id,
				route.Destination.Index,
				route.Destination.Name,
				(route.Source != null) ? route.Source.Name : string.Empty,
				(route.Source != null) ? route.Source.Id : string.Empty,
				(route.Source != null) ? route.Source.Type : string.Empty
			};
		}

		private static ClientQueueMethodTree FromRow(string[] row)
		{
			int length = row.Length;
			if (length != ColumnCount)
			{
				Log.TraceEvent(TraceEventType.Error, 0, "Row Data incorrect length ({0} instead of {1})", length, ColumnCount);
				return null;
			}
			string destinationId = row[0];
			string destinationIndex = row[1];
			string destinationName = row[2];
			// Column 4 holds the source id and column 3 holds its name, as ToRow writes them.
			string sourceId = row[4];
			string sourceName = row[3];
			string sourceType = row[5];
			return new ClientQueueMethodTree(new MenuTreeMethodTree(destinationId, destinationIndex, destinationName), new MemoryOptionsMethodTree(sourceId, sourceName, sourceType));
		}

		public IEnumerable<string[]> ToRows(IEnumerable<ClientQueueMethodTree> routes)
		{
			List<string[]> list = new List<string[]>();
			list.Add(HeaderRow);
			foreach (ClientQueueMethodTree route in routes)
			{
				list.Add(ToRow(route).ToArray());
			}
			return list;
		}

		public IEnumerable<ClientQueueMethodTree> FromRows(string[][] rows)
		{
			List<ClientQueueMethodTree> list = new List<ClientQueueMethodTree>();
			foreach (string[] row in rows)
			{
				// Header rows are matched cell by cell and skipped wherever they appear.
				if (row.SequenceEqual(HeaderRow))
				{
					continue;
				}
				ClientQueueMethodTree route = FromRow(row);
				// Only a wrong row length gives null; FromRow logs that, and this logs the whole
				// row as well.
				if (route == null)
				{
					Log.TraceEvent(TraceEventType.Error, 0, "Row Data not valid (\"{0}\")", string.Join(",", row));
				}
				else
				{
					list.Add(route);
				}
			}
			return list;
		}
	}
}
