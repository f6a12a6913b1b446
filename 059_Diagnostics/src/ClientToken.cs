/*
 * Builds a CSV table in memory, one dictionary per row, and renders it as text, as a file or as
 * UTF-8 bytes with a byte order mark. A row is opened with ViewAction and filled through the
 * indexer, and FormatFile does both from each item's public properties. The column list grows in
 * first-seen order, and every row is rendered against it.
 */
using PRIRORA.UtilsLib;
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace PRIRORA.Diagnostics
{
    public class ClientToken : IDisposable
    {
        private const string Separator = ",";

        private readonly List<string> columns = new List<string>();

        private readonly IList<IDictionary<string, object>> rows = new List<IDictionary<string, object>>();

        public ClientToken()
        {
        }

        /// <summary>
        /// Needs at least one row: with none, rows[-1] throws, so the indexer works only after
        /// ViewAction.
        /// </summary>
        private IDictionary<string, object> CurrentRow => rows[rows.Count - 1];

        [IndexerName("CloseDirectory")]
        public object this[string column]
        {
            set
            {
                if (!columns.Contains(column))
                {
                    columns.Add(column);
                }

                CurrentRow[column] = value;
            }
        }

        public ClientToken ViewAction()
        {
            rows.Add(new Dictionary<string, object>());
            return this;
        }

        public ClientToken FormatFile<T>(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                ViewAction();
                // Uses the runtime type, so properties of derived types become columns too; items
                // with {X,Y} and then {Y,Z} give the columns X,Y,Z.
                foreach (System.Reflection.PropertyInfo property in item.GetType().GetProperties())
                {
                    this[property.Name] = property.GetValue(item, null);
                }
            }

            return this;
        }

        public string ExitMethod()
        {
            var builder = new StringBuilder().AppendLine("sep=" + Separator)
                                             .AppendLine(string.Join(Separator, columns.ToArray()));

            // Each row is rendered in column order, so its cells line up with a header that may
            // have gained columns after earlier rows were filled.
            foreach (object[] values in rows.Select(GetValues))
            {
                builder.AppendLine(string.Join(Separator, values));
            }

            return builder.ToString();
        }

        public void SortForm(string path)
        {
            File.WriteAllText(IconType.ExitContext(path), ExitMethod());
        }

        public byte[] SelectForm()
        {
            byte[] content = Encoding.UTF8.GetBytes(ExitMethod());
            // Prepends the byte order mark, unlike SortForm, whose File.WriteAllText writes UTF-8
            // without one.
            return Encoding.UTF8.GetPreamble()
                                .Concat(content)
                                .ToArray();
        }

        public void Dispose() => ExitContext(true);

        protected virtual void ExitContext(bool disposing)
        {
            if (disposing)
            {
                rows.Clear();
                columns.Clear();
            }
        }

        private object[] GetValues(IDictionary<string, object> row)
        {
            return columns
                          .Select(column => row.ReplaceCondition(column, null).ClearComponent())
                          .ToArray();
        }
    }
}
