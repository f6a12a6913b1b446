/*
 * Builds CSV text in memory. Each row is a dictionary keyed by column name, and the column list
 * grows in first-seen order as fields are set. AddRow must be called before the indexer, because
 * the indexer always writes into the last row added. AddRows does this for each object by
 * reflecting over its properties. Export then emits a "sep=," line, a header and each row's values
 * in column order, formatting every cell with MakeValueCsvFriendly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text;

using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics.Csv
{
    public class CsvExport : IDisposable
    {
        #region Readonly & Static Fields

        private const string Separator = ",";

        private readonly List<string> columns = new List<string>();
        private readonly List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();

        #endregion Readonly & Static Fields

        #region Constructors

        public CsvExport() { }

        #endregion Constructors

        #region Indexers

        /// <summary>
        /// With no rows yet this indexes position -1, which throws ArgumentOutOfRangeException, so
        /// setting a field before AddRow fails.
        /// </summary>
        private Dictionary<string, object> CurrentRow { get { return this.rows[this.rows.Count - 1]; } }

        public object this[string field]
        {
            set
            {
                // A column first seen in a later row is not back-filled, and earlier rows export
                // an empty cell for it. Setting the same field twice in one row overwrites the
                // earlier value.
                if (!this.columns.Contains(field))
                    this.columns.Add(field);
                this.CurrentRow[field] = value;
            }
        }

        #endregion Indexers

        #region Publishing

        public CsvExport AddRow()
        {
            this.rows.Add(new Dictionary<string, object>());
            return this;
        }

        public CsvExport AddRows<T>(IEnumerable<T> objects)
        {
            foreach (var item in objects)
            {
                this.AddRow();
                // Properties come from the runtime type, so a derived object adds its extra
                // properties as new columns. A null item throws here.
                foreach (var property in item.GetType().GetProperties())
                    this[property.Name] = property.GetValue(item, null);
            }
            return this;
        }

        public string Export()
        {
            // The "sep=," first line tells spreadsheet readers the delimiter. Header names are
            // joined as-is, without the quoting applied to values.
            var builder = new StringBuilder().AppendLine("sep=,").AppendLine(string.Join(CsvExport.Separator, this.columns.ToArray()));
            foreach (var values in this.rows.Select(this.GetRowValues))
                builder.AppendLine(string.Join(CsvExport.Separator, values));
            return builder.ToString();
        }

        public void ExportToFile(string path) { File.WriteAllText(path.PrepareCsvFilePath(), this.Export()); }

        public byte[] ExportToBytes()
        {
            var bytes = Encoding.UTF8.GetBytes(this.Export());
            // Prepends the UTF-8 byte-order mark so readers detect the encoding. ExportToFile
            // writes through File.WriteAllText instead.
            return Encoding.UTF8.GetPreamble().Concat(bytes).ToArray();
        }
        #endregion Publishing
        #region Hierarchy Management

        public void Dispose() { this.Dispose(true); }

        #endregion Hierarchy Management
        #region Direct Internals

        /// <summary>
        /// Disposing only empties the in-memory lists, and the instance can still be used
        /// afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
                return;
            this.rows.Clear();
            this.columns.Clear();
        }

        #endregion Direct Internals

        #region Functions

        private object[] GetRowValues(Dictionary<string, object> row)
        {
            // A field absent from a row is looked up with null as the fallback, and
            // MakeValueCsvFriendly turns null into an empty cell.
            return this.columns.Select(column => (object)DictionaryHelperFunctions.TryGetValueOrDefault(row, column, null).MakeValueCsvFriendly()).ToArray();
        }

        #endregion Functions
    }
}
