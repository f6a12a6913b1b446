/*
 * Renders a sequence of elements as a fixed-width text table with one column per ColumnDefinition.
 * Tabulate picks the standard or verbose column set, copied under the lock, and runs every
 * selector on every element. It then pads each column to its widest text, ends each cell with a
 * bar, and writes an upper-case header row, a dashed rule, one line per element and a closing
 * rule. Dispose empties the column lists under the same lock, so later tables have no columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp.OutputFormatting
{
    public class Tabulator<T> : IDisposable {
        readonly List<ColumnDefinition<T>> m_columnDefinitions;
        /// <summary>
        /// Null when the single-list constructor was used; GetColumnDefinitions then falls back to
        /// the standard columns.
        /// </summary>
        readonly List<ColumnDefinition<T>> m_verboseColumnDefinitions;

        readonly object m_lock = new object();

        public Tabulator(params ColumnDefinition<T>[] columnDefinitions) {
            PriroraAssert.Assert(columnDefinitions != null, "Tabulator: columnDefinitions must not be null!");
            PriroraAssert.Assert(
                columnDefinitions.ForAll(columnDefinition => columnDefinition != null),
                "Tabulator: columnDefinitions must not contain null!"
            );

            m_columnDefinitions = columnDefinitions.ToList();
        }

        public Tabulator(ColumnDefinition<T>[] standardColumnDefinitions, ColumnDefinition<T>[] additionalColumnDefinitions) {
            PriroraAssert.Assert(standardColumnDefinitions != null, "Tabulator: standardColumnDefinitions must not be null!");
            PriroraAssert.Assert(
                standardColumnDefinitions.ForAll(columnDefinition => columnDefinition != null),
                "Tabulator: standardColumnDefinitions must not contain null!"
            );
            PriroraAssert.Assert(additionalColumnDefinitions != null, "Tabulator: additionalColumnDefinitions must not be null!");
            PriroraAssert.Assert(
                additionalColumnDefinitions.ForAll(columnDefinition => columnDefinition != null),
                "Tabulator: additionalColumnDefinitions must not contain null!"
            );

            m_columnDefinitions = standardColumnDefinitions.ToList();
            // Combines the standard and additional definitions into a separate list that is used
            // only for verbose output.
            m_verboseColumnDefinitions = Enumerables.Flatten(new IEnumerable<ColumnDefinition<T>>[] { m_columnDefinitions, additionalColumnDefinitions }).ToList();
        }

        static string Tabulate(T[] elements, IEnumerable<ColumnDefinition<T>> columnDefinitions) {
            PriroraAssert.Assert(elements != null, "Tabulator.Tabulate: elements must not be null!");
            PriroraAssert.Assert(columnDefinitions != null, "Tabulator.Tabulate: columnDefinitions must not be null!");
            
            var table = (
                from columnDefinition in columnDefinitions
                let header = columnDefinition.Header
                let values = elements.Select(element => columnDefinition.ValueSelector(element)).Select(value => value != null ? value.ToString() : string.Empty).ToArray()
                select new { header, valueStrings = values }
            ).Select(column => {
                // The width is the widest cell or header plus one space. Header "Name" with cells
                // "Al" and "Bobby" gives max(5, 4) + 1 = 6. With no elements, FirstOrDefault
                // yields 0 and the header length decides.
                var columnWidth = Math.Max(column.valueStrings.Select(s => s.Length).OrderByDescending(length => length).FirstOrDefault(), column.header.Length) + 1;//1 for padding
                Func<string, string> padString = s => s.PadRight(columnWidth) + "|";//1 for adding the column divider
                // The width also counts the bar, so in that example every padded cell is 7
                // characters long.
                return new { header = padString(column.header.ToUpperInvariant()), valueStrings = column.valueStrings.Select(padString).ToArray(), width = columnWidth + 1 };//1 for padding
            }).ToArray();

            var sb = new StringBuilder();
            // Summing the column widths makes the rule exactly as long as a full row; columns of 7
            // and 5 give 12 dashes.
            var headerSeparatorWidth = table.Select(column => column.width).Aggregate(0, (sum, width) => sum + width);
            var headerSeparator = new string('-', headerSeparatorWidth);

            foreach(var header in table.Select(column => column.header)) {
                sb.Append(header);
            }
            sb.AppendLine();
            sb.AppendLine(headerSeparator);
            
            // The element is unused; the index from Select picks the i-th padded cell of each
            // column. These line up because every column was built from the same elements array in
            // the same order.
            Func<T, int, IEnumerable<string>> getValueRow = (element, i) => from column in table select column.valueStrings[i];

            // With no elements, only the header row and two rules are written.
            foreach(var paddedValueRow in elements.Select(getValueRow)) {
                foreach(var value in paddedValueRow) {
                    sb.Append(value);
                }
                sb.AppendLine();
            }

            sb.AppendLine(headerSeparator);

            var result = sb.ToString();
            PriroraAssert.Assert(result != null, "Tabulator.Tabulate: result should not be null!");
            return result;
        }

        public string Tabulate(IEnumerable<T> elements, bool verbose = false) {
            PriroraAssert.Assert(elements != null, "Tabulator.Tabulate: elements must not be null!");

            // Materialising once means a lazy sequence is enumerated a single time, and every
            // column indexes the same snapshot.
            return Tabulate(elements.ToArray(), GetColumnDefinitions(verbose));
        }

        IEnumerable<ColumnDefinition<T>> GetColumnDefinitions(bool verbose) {
            lock(m_lock) {
                // Returning an array copy lets the caller build the table outside the lock while
                // Dispose may clear the lists.
                var definitions = verbose ? (m_verboseColumnDefinitions ?? m_columnDefinitions) : m_columnDefinitions;
                return definitions.ToArray();
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does any work; clearing inside the lock keeps it from
        /// overlapping the copy made in GetColumnDefinitions.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if(disposing) {
                lock(m_lock) {
                    m_columnDefinitions.Clear();
                    if(m_verboseColumnDefinitions != null) {
                        m_verboseColumnDefinitions.Clear();
                    }
                }
            }
        }
    }
}
