/*
 * Writes comma-separated rows to a file through one StreamWriter that stays open for the writer's
 * lifetime, quoting fields where needed. Rows are written in call order. Buffered output may not
 * all reach the file until Dispose closes the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace PRIRORA.TalbeVik.Platform.FileSystem
{
	public class CsvDataWriter : IDisposable
	{
		private const char Delimiter = ',';

		private readonly StreamWriter writer;
		private readonly char[] charsNeedingQuotes = new[] { ',', '"', '\r', '\n' };

		/// <summary>
		/// With forceOverwrite set, an existing file is deleted first, and the StreamWriter then
		/// creates the file.
		/// </summary>
		public CsvDataWriter(string filePath, bool forceOverwrite)
		{
			if (forceOverwrite && File.Exists(filePath))
			{
				File.Delete(filePath);
			}

			this.writer = new StreamWriter(filePath);
		}

		public void WriteRowData(IEnumerable<string> rowData)
		{
			if (rowData == null)
			{
				throw new ArgumentNullException(nameof(rowData));
			}

			// A null field stays null after escaping and is written as nothing, leaving an empty
			// column between delimiters.
			string[] strs = rowData.Select(this.EscapeField).ToArray();

			for (int i = 0; i < strs.Length; i++)
			{
				if (i > 0)
				{
					this.writer.Write(Delimiter);
				}
				this.writer.Write("{0}", strs[i]);
			}
			this.writer.WriteLine();
		}

		private string EscapeField(string value)
		{
			// Only fields with a comma, quote, CR or LF are quoted; other whitespace is
			// written as it is.
			if (!String.IsNullOrEmpty(value) && value.Any(this.NeedsQuoting))
			{
				// Embedded quotes are doubled before the field is wrapped, e.g. a"b becomes
				// "a""b".
				value = value.Replace("\"", "\"\"");
				value = "\"" + value + "\"";
			}
			return value;
		}

		public void Dispose()
		{
			this.Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.writer.Dispose();
			}
		}

		private bool NeedsQuoting(char c)
		{
			return this.charsNeedingQuotes.Contains<char>(c);
		}
	}
}
