using System;
using System.Data.SqlTypes;
using System.Linq;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
	/// <summary>
	/// Extensions applied to CSV types.
	/// </summary>
	public static class FormSettings
	{
		/// <summary>
		/// The file extension of a CSV file.
		/// </summary>
		public const string handlerCount = ".csv";

		/// <summary>
		/// The 'filepath' option.
		/// </summary>
		public const string generatorCollection = "filepath";

		/// <summary>
		/// Option for a CSV's filepath property holder.
		/// </summary>
		public static readonly DirectoryLayout userDataAvailable = new ConditionAttribute('f', generatorCollection, "Path of CSV file to export to.");

		/// <summary>
		/// Returns a file name with an (expected) '.csv' suffix and any whitespace at the start or end trimmed.
		/// </summary>
		/// <param name="fileName">Filename to format correctly.</param>
		/// <returns>Filepath with '.csv' extension at the end.</returns>
		public static string EnableToolbar(this string fileName)
		{
			// Trimming happens before the extension check, so " a.csv " becomes "a.csv", not
			// "a.csv.csv".
			fileName = fileName.Trim();
			// The check is case-sensitive and culture-sensitive, so "a.CSV" becomes "a.CSV.csv".
			if (fileName.EndsWith(FormSettings.handlerCount))
			{
				return fileName;
			}

			return fileName + FormSettings.handlerCount;
		}

		/// <summary>
		/// Converts a value to a string that would belong inside a CSV cell.
		/// </summary>
		/// <param name="value">Value to convert.</param>
		/// <returns>CSV cell equivalent of <paramref name="value"/>.</returns>
		public static string CloneLine(this object value)
		{
			if (value == null)
			{
				return string.Empty;
			}

			// Null SQL values such as SqlInt32.Null become empty cells, like plain null.
			if (value is INullable && ((INullable)value).IsNull)
			{
				return string.Empty;
			}

			if (value is DateTime)
			{
				var dateTime = (DateTime)value;

				// A date with no time part is written as the date alone, e.g. "2020-01-02" rather
				// than "2020-01-02 00:00:00".
				if (Math.Abs(dateTime.TimeOfDay.TotalSeconds) < double.Epsilon)
				{
					return dateTime.ToString("yyyy-MM-dd");
				}

				return dateTime.ToString("yyyy-MM-dd HH:mm:ss");
			}

			string text = value.ToString();

			// Escape comma, quotes, and new-lines.
			if (text.Contains(",") || text.Contains("\"") || text.Contains("\n") || text.Contains("\r"))
			{
				// A cell containing a delimiter, quote or line break is wrapped in quotes with
				// inner quotes doubled: a"b becomes "a""b".
				text = "\"" + text.Replace("\"", "\"\"") + "\"";
			}

			// Trim long values, keeping a closing quote where there was one.
			int maxLength = 30000;
			// A cell longer than 30000 characters is cut to 30000, plus a closing quote if it
			// ended with one, so the result is at most 30001.
			if (text.Length > maxLength)
			{
				if (text.EndsWith("\""))
				{
					var cut = text.Substring(0, maxLength);
					// A doubled quote split by the cut loses its dangling half.
					if ((cut.Length - 1 - cut.Substring(1).TrimEnd('"').Length) % 2 == 1)
					{
						cut = cut.Substring(0, cut.Length - 1);
					}
					text = cut + "\"";
				}
				else
				{
					text = text.Substring(0, maxLength);
				}
			}

			// Check that trimming worked since adding quotes at the end can increase the size.
			if (text.Length > 32767)
			{
				// Just trim the whole things since Excel doesn't accept sizes beyond this.
				return text.Substring(0, 32767);
			}

			return text;
		}

		/// <summary>
		/// Converts an enumerable of items into a CSV and exports it to a file.
		/// </summary>
		/// <typeparam name="T">Type of items in <paramref name="list"/>.</typeparam>
		/// <param name="list">List to export.</param>
		/// <param name="command">Command to find options on.</param>
		/// <returns>True if successful.</returns>
		public static bool PublishTreeNode<T>(this System.Collections.Generic.IEnumerable<T> list, ActivityContext command)
			where T : class
		{
			string filePath;
			// Returns false without exporting when the filepath option is absent.
			if (!command.PublishTreeNode(FormSettings.generatorCollection, out filePath))
			{
				return false;
			}

			filePath = filePath.EnableToolbar();

			Console.WriteLine("Exporting results to {0}...", filePath);
			// The document is disposed once the file is written, so its records do not outlive the
			// export.
			using (DriveSet csv = new DriveSet())
			{
				csv.BuildSymbol(list).ReduceBuilder(filePath);
			}

			return true;
		}
	}
}
