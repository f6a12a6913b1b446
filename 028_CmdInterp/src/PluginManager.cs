using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// Helpers for menu display.
    /// </summary>
    public static class CommandEditor
    {
        /// <summary>
        /// Returns "X" for a set flag, otherwise an empty string.
        /// </summary>
        /// <returns>The mark.</returns>
        /// <param name="value">The flag.</param>
        public static string BatchBuildMenu(this bool value)
        {
            return value ? "X" : string.Empty;
        }
    }

    /// <summary>
    /// Menu representation.
    /// </summary>
    /// <typeparam name="T">The data type.</typeparam>
    public class DatabaseSerializer<T> : IDisposable
    {
        /// <summary>
        /// The lock object to ensure thread safety when switching templates
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// The menu actions.
        /// </summary>
        private readonly List<PaneEditor<T>> menuActions;
        /// <summary>
        /// The menu actions together with the input menu actions.
        /// </summary>
        private readonly List<PaneEditor<T>> allActions;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="CmdInterp.DatabaseSerializer`1"/> class.
        /// </summary>
        /// <param name="menuActions">The menu actions.</param>
        public DatabaseSerializer(params PaneEditor<T>[] menuActions)
        {
            this.menuActions = menuActions.ToList();
        }

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="CmdInterp.DatabaseSerializer`1"/> class.
        /// </summary>
        /// <param name="menuActions">The menu actions.</param>
        /// <param name="inputActions">The input menu actions.</param>
        public DatabaseSerializer(PaneEditor<T>[] menuActions, PaneEditor<T>[] inputActions)
        {
            this.menuActions = menuActions.ToList();
            // The combined list holds the menu columns followed by the input columns. With the
            // first constructor it stays null, and the input flag falls back to the menu columns
            // alone.
            allActions = AddinSet.BatchBuildMenu(new IEnumerable<PaneEditor<T>>[] { this.menuActions, inputActions }).ToList();
        }

        private static string BuildTable(T[] views, IEnumerable<PaneEditor<T>> actions)
        {
            var table = new TableData { items = views };
            // Each column's cells are turned into text for every row before widths are measured,
            // since a column's width depends on its longest cell.
            table.columns = actions.Select(action => table.CreateColumn(action)).Select(ToColumn).ToArray();
            var result = new StringBuilder();
            // The total width is the sum of the column widths, each one more than its padded cell.
            // Two columns of width 6 and 9 give a separator of 15 dashes.
            var totalWidth = table.columns.Select(ColumnWidth).Aggregate(0, Add);
            var separator = new string('-', totalWidth);
            foreach (var header in table.columns.Select(ColumnHeader))
                result.Append(header);
            result.AppendLine();
            result.AppendLine(separator);
            // Row i takes the i-th text of every column, so every column must have one text per
            // item, in the order of the items array.
            foreach (var row in table.items.Select((item, index) => table.GetRow(item, index)))
            {
                foreach (var cell in row)
                    result.Append(cell);
                result.AppendLine();
            }
            result.AppendLine(separator);
            return result.ToString();
        }

        /// <summary>
        /// Concatenates all row captions to a table.
        /// </summary>
        /// <param name="views">Several objects that are shown as rows of the table.</param>
        /// <param name="addUi">If set to <c>true</c> the input menu actions are included.</param>
        /// <returns>A string containing all data captions for the utils.</returns>
        public string ExitProject(IEnumerable<T> views, bool addUi = false)
        {
            // The views are copied to an array once, so every column reads the same rows in the
            // same order.
            return BuildTable(views.ToArray(), GetActions(addUi));
        }

        /// <summary>
        /// Gets the menu items.
        /// </summary>
        /// <returns>The menu items.</returns>
        /// <param name="addUi">If set to <c>true</c> add user interface.</param>
        private IEnumerable<PaneEditor<T>> GetActions(bool addUi)
        {
            lock (syncRoot)
            {
                // The list is copied under the lock so that building the table never walks a list
                // that Dispose is clearing.
                var actions = addUi ? allActions ?? menuActions : menuActions;
                return actions.ToArray();
            }
        }

        /// <summary>
        /// Releases all resource used by the <see cref="CmdInterp.DatabaseSerializer`1"/> object.
        /// </summary>
        /// <remarks>Call <see cref="Dispose()"/> when you are finished using the <see cref="CmdInterp.DatabaseSerializer`1"/>. The
        /// <see cref="Dispose()"/> method leaves the
        /// <see cref="CmdInterp.DatabaseSerializer`1"/> in an unusable
        /// state.</remarks>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose the specified disposing.
        /// </summary>
        /// <param name="disposing">Set to <c>true</c> to dispos this instance.</param>
        private void Dispose(bool disposing)
        {
            // Dispose only clears the lists; after it, tables have no columns.
            if (!disposing) return;
            lock (syncRoot)
            {
                menuActions.Clear();

                if (allActions != null)
                    allActions.Clear();
            }
        }

        private static MethodToken<string, string[], int> ToColumn(ConditionHelper<string, string[]> element)
        {
            // With no rows the longest cell counts as 0 and the caption alone sets the width.
            var longest = element.valueStrings.Select(TextLength).OrderByDescending(Identity).FirstOrDefault();
            var padder = new Padder
                           {
                               width = Math.Max(longest, element.header.Length) + 1
                           };
            var selector = new Func<string, string>(padder.Pad);
            // The caption is upper-cased only after padding was measured on it; since upper-casing
            // usually keeps the length, the header still lines up with the cells.
            return new MethodToken<string, string[], int>(selector(element.header.ToUpper()), element.valueStrings.Select(selector).ToArray(),
                                  padder.width + 1);
        }

        private static int ColumnWidth(MethodToken<string, string[], int> el)
        {
            return el.width;
        }

        private static int Add(int output, int str)
        {
            return output + str;
        }

        private static string ColumnHeader(MethodToken<string, string[], int> el)
        {
            return el.header;
        }

        private static int TextLength(string x)
        {
            return x.Length;
        }

        private static int Identity(int x)
        {
            return x;
        }

        private class TableData
        {
            public MethodToken<string, string[], int>[] columns;
            public T[] items;

            /// <summary>
            /// Enumerate the objects and convert their content to string.
            /// The conversion to string occurs imediately, because the conversion depends
            /// on the used column.
            /// </summary>
            /// <param name="element">A menu entry for every object.</param>
            /// <returns>A ConditionHelper with contents of the object.</returns>
            public ConditionHelper<string, string[]> CreateColumn(PaneEditor<T> element)
            {
                var caption = element.UncheckSolution;
                var values = (from item in items
                                 select AsText(element.ListBuilder(item))).ToArray();
                return new ConditionHelper<string, string[]>(caption, values);
            }

            /// <summary>
            /// Gets the padded cells of the row at the specified index.
            /// </summary>
            /// <returns>The cells.</returns>
            /// <param name="item">Element.</param>
            /// <param name="index">Row index.</param>
            public IEnumerable<string> GetRow(T item, int index)
            {
                return columns.Select(column => column.valueStrings[index]);
            }

            private static string AsText(object obj)
            {
                return (obj == null) ? String.Empty
                    : obj.ToString();
            }
        }

        private class Padder
        {
            public int width;

            /// <summary>
            /// Pad the specified val.
            /// </summary>
            /// <returns>The pad.</returns>
            /// <param name="val">Value.</param>
            public string Pad(string val)
            {
                // Every cell ends with a bar, so the padded text plus the bar is one character
                // wider than the padding width.
                return val.PadRight(width) + "|";
            }
        }
    }
}
