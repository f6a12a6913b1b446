/*
 * Renders items as a text table whose columns come from ToolboxProvider objects, each supplying a
 * header and a getter per item. Every cell is padded to its column's widest entry and followed by
 * a bar. Dash separators as wide as all columns frame the rows.
 */
namespace PRIRORA.CmdInterp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    public class StoreList<T> : IDisposable
    {
        private readonly List<ToolboxProvider<T>> providers;

        public StoreList(params ToolboxProvider<T>[] providers)
        {
            this.providers = providers.ToList();
        }

        public IEnumerable<ToolboxProvider<T>> SortTemplate => providers;

        public string ReducePane(IEnumerable<T> items)
        {
            var rows = items.ToArray();
            // Null values become empty strings; each column keeps its header with one formatted
            // string per row, in row order.
            var columns = SortTemplate.Select(p => new BuilderDictionary<string, string[]>(p.SortClient, rows.Select(o => p.QuoteControl(o)).Select(o => o == null ? string.Empty : o.ToString()).ToArray())).Select(_ =>
                 {
                     // Example: header Name and longest value Widget give max(6, 4) + 1 = 7, so
                     // cells pad to 7 and gain a bar.
                     int ret = Math.Max(_.valueStrings.Select(s => s.Length).OrderByDescending(j => j).FirstOrDefault(), _.header.Length) + 1;
                     System.Func<string, string> pad = (j) => j.PadRight(ret) + "|";
                     // Headers are upper-cased, and the stored width of 8 in that example counts
                     // the bar, so the separator sum matches the printed row length.
                     return new DiskDesigner<string, string[], int>(pad(_.header.ToUpper()), _.valueStrings.Select(pad).ToArray(), ret + 1);
                 }).ToArray();
            StringBuilder sb = new StringBuilder();
            int tblsize = columns.Select(_ => _.width).Aggregate(0, (prev, cur) => prev + cur);
            string separator = new string('-', tblsize);
            foreach (var str in columns.Select(c => c.header))
            {
                sb.Append(str);
            }

            sb.AppendLine();
            sb.AppendLine(separator);
            // Rows are rebuilt by index across columns, which relies on every column holding
            // exactly one string per item.
            foreach (var row in rows.Select((r, idx) => columns.Select(c => c.valueStrings[idx])))
            {
                foreach (var v in row)
                {
                    sb.Append(v);
                }

                sb.AppendLine();
            }

            sb.AppendLine(separator);

            return sb.ToString();
        }

        public void Dispose() => Dispose(true);

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose only empties the provider list.
                providers.Clear();
            }
        }
    }
}
