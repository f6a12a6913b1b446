using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics {
	public static class EditorStack {

		/// <summary>
		/// File extension used by default (.csv), appended if not already provided.
		/// </summary>
		public const string currentData = ".csv";

		/// <summary>
		/// Export-CSV path argument name.
		/// </summary>
		public const string lockEnabled = "filepath";

		/// <summary>
		/// Export-CSV filepath argument handler.
		/// </summary>
		public static readonly ResourceSite lastOptions = new StubTable('f', lockEnabled, "Path of CSV file to export to.");

		/// <summary>
		/// Normalizes filepaths used for Export-CSV.
		/// </summary>
		public static string ProcessToolbar(this string str) {
			str = str.Trim();
			// Matching is case-sensitive, so "a.CSV" becomes "a.CSV.csv".
			if (!str.EndsWith(currentData)) return str + currentData;
			return str;
		}

		/// <summary>
		/// Formats any instance into a value that can be put into a CSV cell.
		/// </summary>
		public static string ViewTeltanex(this object obj) {
			if (obj == null) return string.Empty;
			// Database null values become empty cells just like a plain null.
			if (obj is INullable && ((INullable)obj).IsNull) return string.Empty;
			if (obj is DateTime dt) {
				// A midnight time is written as a date only, for example 2020-01-31 rather than
				// 2020-01-31 00:00:00.
				if (Math.Abs(dt.TimeOfDay.TotalSeconds) < double.Epsilon) return dt.ToString("yyyy-MM-dd");
				else return dt.ToString("yyyy-MM-dd HH:mm:ss");
			}
			var str = obj.ToString();
			// Values holding a comma, quote or line break are quoted with inner quotes doubled, so
			// "a"b" becomes """a""b""".
			if (str.Contains(",") || str.Contains("\"") || str.Contains("\n") || str.Contains("\r"))
				str = "\"" + str.Replace("\"", "\"\"") + "\"";
			if (str.Length > 30000) { // Excel's max char length/cell with leeway
				// The closing quote is re-added after cutting, so a quoted value stays quoted at
				// 30001 characters.
				if (str.EndsWith("\"")) {
					var cut = str.Substring(0, 30000);
					// A doubled quote split by the cut loses its dangling half.
					if ((cut.Length - 1 - cut.Substring(1).TrimEnd('"').Length) % 2 == 1) cut = cut.Substring(0, cut.Length - 1);
					str = cut + '"';
				}
				else str = str.Substring(0, 30000);
			}
			if (str.Length > 32767) return str.Substring(0, 32767);
			return str;
		}

		/// <summary>
		/// Writes instances to a CSV file.
		/// </summary>
		public static bool BuildQueue<TObj>(this IEnumerable<TObj> objs, StubLoader Args) where TObj : class {
			// Returns false without writing when no file path argument was given, letting the
			// caller print results instead.
			if (!Args.BuildQueue(lockEnabled, out var path)) return false;
			path = ProcessToolbar(path);
			Console.WriteLine("Exporting results to {0}...", path);
			using (var csv = new ServerType())
				csv.
					ToggleDrive(objs).
					AddConnection(path);
			return true;
		}
	}
}
