using System;
using System.IO;
using System.Linq;

namespace PRIRORA.TalbeVik.FileSystem
{
    public class CsvDataWriter : IDisposable
    {

        // explicitly tied to CSV standard
        private const char Delimiter = ','; // CSV explicit

        // Characters that require the value to be quoted.
        private readonly char[] m_charsToEscape =
            {
                Delimiter, // CSV explicit
                '"', /* Quote Char */
                '\r', '\n', /* Newline chars */
            };


        // the output stream
        private readonly StreamWriter m_writer;

        /// <summary>
        /// Without forceOverwrite the StreamWriter still overwrites, so the delete changes nothing
        /// except that a locked or read-only file fails at the delete.
        /// </summary>
        public CsvDataWriter(string filePath, bool forceOverwrite)
        {
            if (forceOverwrite)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            this.m_writer = new StreamWriter(filePath);
        }

        /// <summary>
        /// Writes a single row of data.
        /// </summary>
        /// <param name="rowData">The list of values to write.</param>
        public void WriteRowData(System.Collections.Generic.IEnumerable<string> rowData)
        {
            if (rowData == null)
                throw new ArgumentNullException("rowData");

            // For each item write a properly escaped string,
            // and follow it with a comma or a newline if it's the last one.
            string[]
                escapedData =
                    rowData.Select(Escape)
                        .ToArray();

            for (int i = 0; i < escapedData.Length; i++)
            {
                // Separator before every field but the first, so a three-field row gets exactly
                // two commas.
                if (i > 0)
                {
                    this.m_writer.Write(','); // CSV Explicit
                }

                // Null fields come back unchanged from Escape and are written as nothing, giving
                // an empty field.
                this.m_writer.Write("{0}", escapedData[i]);
            }

            this.m_writer.WriteLine();
        }

        /// <summary>
        /// If required, encapsulates the item in quote chars (").
        /// </summary>
        private string Escape(string item)
        {
            // Only values holding a comma, quote or line break are quoted; null or empty values
            // are never quoted.
            if (!string.IsNullOrEmpty(item) && item.Any(NeedsEscaping))
            {
                // Inner quotes are doubled before wrapping, so a"b becomes "a""b".
                item = item.Replace("\"", "\"\"");
                item = "\"" + item + "\"";
            }
            return item;
        }

        #region IDisposable Implementation

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The writer is only disposed when disposing is true; a second Dispose passes the call on
        /// to the already disposed writer again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.m_writer.Dispose();
            }
        }

        #endregion

        private bool NeedsEscaping(char c)
        {
            return this.m_charsToEscape.Contains(c);
        }
    }
}
