using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    ///     Class <see cref="ViewDesigner{T}"/> can be used to encapsulate a list of methods for accessing
    ///     info about some type and output this info to the user as a table.
    /// </summary>
    /// <typeparam name="T">The type to expose info about.</typeparam>
    public class ViewDesigner<T> : IDisposable
    {
        private readonly object syncRoot = new object();
        private readonly List<PartitionStream<T>> columns;
        private readonly List<PartitionStream<T>> allColumns;


        /// <param name="columns"></param>
        public ViewDesigner(params PartitionStream<T>[] columns)
        {
            this.columns = columns.ToList();
        }

        /// <param name="columns"></param>
        /// <param name="extraColumns"></param>
        public ViewDesigner(PartitionStream<T>[] columns, PartitionStream<T>[] extraColumns)
        {
            this.columns = columns.ToList();
            // The full column set is the normal columns followed by the extra ones; with the
            // one-argument constructor it stays null and SelectColumns falls back to the normal
            // columns.
            allColumns = Utils.ProcessStream.DisposeMenu(new IEnumerable<PartitionStream<T>>[] {this.columns, extraColumns}).ToList();
        }


        private static string ProcessTeltanex(T[] items, IEnumerable<PartitionStream<T>> columns)
        {
            // collect all the columns and get some metadata on the data
            // in the process.
            var layouts = columns.Select(column => new NodeSerializer<string, string[]>(column.JoinEmulator,
                    items.Select(item => column.RegisterPath(item)).Select(ToText).ToArray()))
                .Select(BuildColumn).ToArray();

            var text = new StringBuilder();

            // width is the sum of all column widths
            var width = layouts.Select(GetWidth).Aggregate(0, Add);

            var separator = new string('-', width);

            // append the column headers
            foreach (var header in layouts.Select(GetHeader))
            {
                text.Append(header);
            }

            // line separater between column headers and data.
            text.AppendLine();
            text.AppendLine(separator);

            // append the actual data, null values are shown as empty cells.
            foreach (var row in items.Select((item, index) => layouts.Select(layout => layout.valueStrings[index])))
            {
                foreach (var cell in row)
                {
                    text.Append(cell);
                }
                text.AppendLine();
            }

            text.AppendLine(separator);

            return text.ToString();
        }

        /// <param name="items">
        /// </param>
        /// <param name="all">
        /// </param>
        public string ProcessTeltanex(IEnumerable<T> items, bool all = false)
        {
            return ProcessTeltanex(items.ToArray(), SelectColumns(all));
        }


        private IEnumerable<PartitionStream<T>> SelectColumns(bool all)
        {
            lock (syncRoot)
            {
                var selected = !all ? columns : allColumns ?? columns;
                // A copy is returned so that rendering outside the lock is not affected by Dispose
                // clearing the lists.
                return selected.ToArray();
            }
        }


        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose( bool disposing)
        {
            if (disposing)
            {
                lock (syncRoot)
                {
                    columns.Clear();

                    if (allColumns != null)
                    {
                        allColumns.Clear();
                    }
                }
            }
        }

        private static string ToText(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }

        private static BitmapLayout<string, string[], int> BuildColumn(NodeSerializer<string, string[]> column)
        {
            // what is the longest string contained in the column? longest(values) + 1
            var longest = column.valueStrings.Select(GetLength).OrderByDescending(Identity).FirstOrDefault();

            var layout = new
            {
                pad = Math.Max(longest, column.header.Length) + 1
            };

            // returns a string representing the column
            var format = new Func<string, string>((columnData) => columnData.PadRight(layout.pad) + "|");

            // Headers are upper-cased and padded the same way as the cells so the dividers line
            // up.
            return new BitmapLayout<string, string[], int>(format(column.header.ToUpper()), column.valueStrings.Select(format).ToArray(),
                layout.pad + 1);
        }

        private static int GetWidth(BitmapLayout<string, string[], int> layout)
        {
            return layout.width;
        }

        private static int Add(int total, int value)
        {
            return total + value;
        }

        private static string GetHeader(BitmapLayout<string, string[], int> layout)
        {
            return layout.header;
        }

        private static int GetLength(string value)
        {
            // can't let length be empty or null
            return value.Length;
        }

        private static int Identity(int value)
        {
            return value;
        }
    }
}
