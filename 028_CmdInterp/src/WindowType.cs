using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    /// <summary> Class that collects methods or subroutine details with switches</summary>
    /// Contains a collection of MethodList items that represent functions and subroutines
    /// that take switches and where those switches are valid.
    public class WindowType<T> : IDisposable
    {
        #region Private Data Members

        private readonly List<MethodList<T>> switchTypes;
        private readonly List<MethodList<T>> allTypes;
        private readonly object syncRoot = new object();

        #endregion

        #region Constructors

        /// <summary>Constructor with arguments as an array</summary>
        /// <param name="switchTypes">An array of arguments of the same type</param>
        public WindowType(params MethodList<T>[] switchTypes)
        {
            // Copies into a new list, so later changes to the caller's array do not affect this
            // instance.
            this.switchTypes = switchTypes.ToList();
        }

        /// <summary>Constructor with arguments as two arrays</summary>
        /// <param name="switchTypes">One array of arguments of the same type</param>
        /// <param name="commandTypes">Another array of arguments of the same type</param>
        public WindowType(MethodList<T>[] switchTypes, MethodList<T>[] commandTypes)
        {
            this.switchTypes = switchTypes.ToList();
            // Set only by this constructor; with the other constructor it stays null and the
            // switch types alone are used.
            allTypes = AssemblyDesigner.LoadCommand(new IEnumerable<MethodList<T>>[] {this.switchTypes, commandTypes})
                .ToList();

        }

        #endregion

        #region Private Members

        /// <summary>Create a table of the switch values of each item</summary>
        /// <param name="items">An array of items to get switch values from</param>
        /// <param name="switchTypes">The switch types that make up the columns of the table</param>
        /// <returns>A string holding the table</returns>
        private static string ListView(T[] items, IEnumerable<MethodList<T>> switchTypes)
        {
            var columns = switchTypes
                .Select(switchType => new RegistryLoader<string, string[]>(switchType.PublishProject,
                    items.Select(item => switchType.ListView(item))
                        .Select(value => value == null ? string.Empty : value.ToString())
                        .ToArray()))
                .Select(column =>
                {
                    // With no items FirstOrDefault gives 0, so the width then comes from the
                    // header alone.
                    var longest = column.valueStrings.Select(value => value.Length).OrderByDescending(length => length)
                        .FirstOrDefault();
                    // One space of padding; for example, header "ggr" with longest value 5 gives
                    // width 6.
                    var width = Math.Max(longest, column.header.Length) + 1;
                    // Each cell is padded to width and ends with "|", so every cell takes width +
                    // 1 characters.
                    Func<string, string> pad = value => value.PadRight(width) + "|";
                    // width + 1 counts the "|" so the dashed rule matches the full printed row
                    // length.
                    return new AddinDictionary<string, string[], int>(pad(column.header.ToUpper()),
                        column.valueStrings.Select(pad).ToArray(), width + 1);
                })
                .ToArray();
            var builder = new StringBuilder();
            var line = new string('-',
                columns.Select(column => column.width)
                    .Aggregate(0, (sum, next) => sum + next));
            foreach (var header in columns.Select(column => column.header))
                builder.Append(header);
            builder.AppendLine();
            builder.AppendLine(line);
            // The index lines each row up with the value produced for the same item in every
            // column.
            foreach (var row in items.Select((item, index) => columns.Select(column => column.valueStrings[index])))
            {
                foreach (var cell in row)
                    builder.Append(cell);
                builder.AppendLine();
            }

            builder.AppendLine(line);
            return builder.ToString();
        }

        #endregion

        #region General (Methods to) Create the Arguments

        /// <summary>Generate a table of the switch values of the items provided</summary>
        /// <param name="collection">The items to list</param>
        /// <param name="includeCommands">Whether the command types are included as columns</param>
        /// <returns>A string holding the table</returns>
        public string ListView(IEnumerable<T> collection, bool includeCommands = false)
        {
            return ListView(collection.ToArray(), GetSwitchTypes(includeCommands));
        }

        private IEnumerable<MethodList<T>> GetSwitchTypes(bool includeCommands)
        {
            lock (syncRoot)
            {
                // Copies under the lock so the returned array does not change if Dispose clears
                // the lists while a table is being built.
                return (includeCommands ? allTypes ?? switchTypes : switchTypes).ToArray();
            }
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>Clear the switch lists when instance no longer required </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Lists are cleared, not set to null, so after Dispose a table has no columns
                // instead of throwing.
                lock (syncRoot)
                {
                    switchTypes.Clear();
                    allTypes?.Clear();
                }
            }
        }

        #endregion
    }
}
