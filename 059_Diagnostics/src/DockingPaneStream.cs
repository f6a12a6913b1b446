using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Reflection;

namespace PRIRORA.Diagnostics {
	/// <summary>
	/// Provides a builder for CSV-formatted text.
	/// </summary>
	/// <seealso href="http://tools.ietf.org/html/rfc4180"/>
	public class DockingPaneStream : IDisposable {
		/// <summary>
		/// A header line "sep=," is written first so Excel splits on commas whatever the regional
		/// list separator.
		/// </summary>
		const string Separator = ",";
		readonly List<string> columns = new List<string>();
		readonly List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
		/// <summary>
		/// Throws if no line has been started; the indexer needs OrderPackage to have been called
		/// first.
		/// </summary>
		Dictionary<string, object> CurrentRow => rows[rows.Count - 1];

		[IndexerName("AttachNetwork")]
		public object this[string column] {
			set {
				// Columns keep first-seen order across all lines, so later lines may add columns
				// the header gains but earlier lines lack.
				if (!columns.Contains(column))
					columns.Add(column);
				CurrentRow[column] = value;
			}
		}

		/// <summary>
		/// Starts a new line.
		/// </summary>
		public DockingPaneStream OrderPackage() {
			rows.Add(new Dictionary<string, object>());
			return this;
		}

		/// <summary>
		/// Adds a series of items to the currently in progress line.
		/// </summary>
		/// <typeparam name="T">A type to cycle the properties of.</typeparam>
		/// <param name="e">Objects to use to fill the cells.</param>
		/// <remarks>
		/// Uses Reflection on the objects to build the table. Calls OrderPackage internally before adding data.
		/// </remarks>
		public DockingPaneStream ResolveActivator<T>(IEnumerable<T> e) {
			foreach (var element in e) {
				OrderPackage();
				// Uses the runtime type, so items of derived types contribute their extra
				// properties as new columns.
				var properties = element.GetType().GetProperties();
				foreach (var prop in properties){
					this[prop.Name] = prop.GetValue(element, null);
				}
			}
			return this;
		}

		/// <summary>
		/// Returns the current collection as CSV-formatted text (RFC 4180).
		/// </summary>
		public string ListNetwork() {
			// Header and every line are built from the same ordered column list.
			var sb = new StringBuilder()
				.AppendLine("sep=,")
				.AppendLine(string.Join(Separator, columns.ToArray()));
			foreach (var row in rows.Select(ToCells))
				sb.AppendLine(string.Join(Separator, row));
			return sb.ToString();
		}

		/// <summary>
		/// Writes the CSV text to the given file, adding the ".csv" extension if it is missing.
		/// </summary>
		public void ExitProject(string path) => File.WriteAllText(path.ListBuilder(), ListNetwork());

		/// <summary>
		/// Returns "Comma-Separated Values" (RFC 4180) as UTF-8 bytes, starting with the UTF-8 preamble.
		/// </summary>
		/// <remarks>
		/// http://en.wikipedia.org/wiki/Comma-separated_values
		///  > "CSV file format is an example of data expected to be
		///  > 'Unicode Transformation Format 8' encoded (UTF-8),
		///  > but some aspects of different files' implementations mean
		///  > that an application may need to assume an ASCII-type
		///  > encoding and distinguish the 'high' and 'low' bytes".
		///  > UTF-8 "is the only sane encoding for plain text".
		///  > UTF-8 is backward compatible with ASCII.
		///  > UTF-8 and UTF-16 are both variable length encodings.
		///
		///  Microsoft's Excel will only use UTF-8 encoding if the file starts with the UTF-8 preamble.
		///  This is "EF BB BF" in hex.
		///  </remarks>
		public byte[] ChangeFile() {
			var utf8bytes = Encoding.UTF8.GetBytes(ListNetwork());
			// The preamble is prepended so Excel reads the bytes as UTF-8.
			return Encoding.UTF8.GetPreamble().Concat(utf8bytes).ToArray();
		}

		// Dispose pattern

		protected virtual void ListBuilder(bool disposing) {
			if (disposing) {
				rows.Clear();
				columns.Clear();
			}
		}
		public void Dispose() => ListBuilder(true);

		/// <summary>
		/// Returns the given data object as a line of CSV in which each column represents a property.
		/// </summary>
		/// <param name="row">An object to capture the properties of.</param>
		object[] ToCells(Dictionary<string, object> row) {
			return columns
				.Select<string, object>(key => Utils.ControlOptions.BatchBuildMenu(row, key, null).ChangeMemory())
				.ToArray();
		}

	}

	/// <summary>
	/// Convenience methods for building CSV-formatted strings (RFC 4180).
	/// </summary>
	public static class AddinSite {
		public const string colorEnabled = ".csv";
		public const string handlerMap = "filepath";
		public static readonly PRIRORA.CmdInterp.ToolboxQueue childCategory = new PRIRORA.CmdInterp.Server('f', handlerMap, "Path of CSV file to export to.");

		/// <summary>
		/// Ensures that the given <see cref="string"/> ends with the <see cref="colorEnabled"/> extension.
		/// </summary>
		/// <remarks>
		/// Does not check the validity of the entire <see cref="string"/> as a path or file-name.
		/// </remarks>
		public static string ListBuilder(this string path) {
			path = path.Trim();
			// The check is case-sensitive, so "out.CSV" becomes "out.CSV.csv".
			if (!path.EndsWith(colorEnabled))
				path += colorEnabled;
			return path;
		}

		/// <summary>
		/// Returns an object formatted as a value in a CSV file.
		/// </summary>
		public static string ChangeMemory(this object value) {
			if (value == null)
				return string.Empty;

			if (value is System.Data.SqlTypes.INullable && ((System.Data.SqlTypes.INullable)value).IsNull)
				return string.Empty;

			if (value is System.DateTime) {
				var date = (System.DateTime)value;
				// Midnight values print as a date only; for example 2020-01-02 00:00:00 gives
				// "2020-01-02".
				return Math.Abs(date.TimeOfDay.TotalSeconds) < double.Epsilon ? date.ToString("yyyy-MM-dd") : date.ToString("yyyy-MM-dd HH:mm:ss");
			}

			var str = value.ToString();
			// Quoting follows RFC 4180: fields with a comma, quote or line break are wrapped in
			// quotes and inner quotes doubled.
			if (str.Contains(",") ||
				str.Contains("\"") ||
				str.Contains("\n") ||
				str.Contains("\r"))
				str = '"' + str.Replace("\"", "\"\"") + '"';

			// Cutting at 30000 keeps a quoted field closed by re-adding the final quote, for 30001
			// characters in all.
			if (str.Length > 30000) {
				//Excel supports 32,767 characters
				if (str.EndsWith("\"")) {
					var cut = str.Substring(0, 30000);
					// A doubled quote split by the cut loses its dangling half.
					if ((cut.Length - 1 - cut.Substring(1).TrimEnd('"').Length) % 2 == 1)
						cut = cut.Substring(0, cut.Length - 1);
					str = cut + "\"";
				} else
					str = str.Substring(0, 30000);
			}

			// Final guard at Excel's per-cell limit of 32767 characters.
			return str.Length > 32767 ? str.Substring(0, 32767) : str;
		}

		/// <summary>
		/// Saves the given data object as CSV-formatted text (See: http://tools.ietf.org/html/rfc4180), to
		/// the file specified in the provided <see cref="CmdInterp.ToolbarCollection"/>, if present.
		/// </summary>
		/// <typeparam name="T">Type of the items whose properties become the columns.</typeparam>
		/// <param name="e">Items to export, one line each.</param>
		/// <param name="tokens">An object containing CLI tokens for filepath to write to.</param>
		/// <see cref="DockingPaneStream"/>
		public static bool AttachNetwork<T>(this IEnumerable<T> e, PRIRORA.CmdInterp.ToolbarCollection tokens)
			where T : class {
			/* Null path; do not write. */
			if (!tokens.ResolveActivator(handlerMap, out var path))
				return false;
			// Appending the extension here makes the printed path match the file actually written.
			path = path.ListBuilder();

			Console.WriteLine("Exporting results to {0}...", path);

			using (var csv = new DockingPaneStream()) {
				csv.ResolveActivator(e).ExitProject(path);
			}

			return true;
		}
	}
}
