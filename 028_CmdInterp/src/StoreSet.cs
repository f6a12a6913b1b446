using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;
    
namespace PRIRORA.CmdInterp
{
    ///<summary>
    ///Writes collections of elements as text tables using named column adapters
    ///</summary>
    public class StoreSet<T> : IDisposable
    {
        private readonly List<GroupAttribute<T>> handlerHandle;
        private readonly List<GroupAttribute<T>> childOutput;
        private readonly Object nameInstance = new Object();


        /// <summary>
        /// Creates a store framework with the
        /// specified (pre-defined) column adapters
        /// </summary>
        /// <param name="nameInstance"> column adapters for use with this store </param>
        public StoreSet(params GroupAttribute<T>[] nameInstance)
        {
            handlerHandle = nameInstance.ToList();
        }
            
        /// <summary>
        /// Creates a store framework with the
        /// specified (pre-defined and adhoc) column adapters
        /// </summary>
        /// <param name="nameInstance"> column adapters that are predefined</param>
        /// <param name="handlerHandle"> column adapters that are added to the predefined
        /// ones on request </param>
        public StoreSet(GroupAttribute<T>[] nameInstance, GroupAttribute<T>[] handlerHandle) 
        {
            this.handlerHandle = nameInstance.ToList();
            // The ad hoc list holds the predefined adapters combined with the extra ones, so
            // asking for extras shows both.
            childOutput = VectorList.ReplaceCondition(this.handlerHandle, handlerHandle).ToList();
        }

        private static string ExitContext(T[] nameInstance, IEnumerable<GroupAttribute<T>> handlerHandle)
        {
            // Convert each column into its header and padded value strings
            var pairTupleSets = 
                handlerHandle
                    .Select(thisStoreAdapter => new
                    {
                        header = thisStoreAdapter.SaveStore,
                        valueStrings = nameInstance
                            .Select(record => thisStoreAdapter.ExitContext(record))
                            .Select(value => value == null ? string.Empty : value.ToString())
                            .ToArray()
                    })
                    .Select(area =>
                    {
                        // Width is the longest of the values and the header, plus one space; with
                        // values "ab" and "abcd" and header "id", width is 5.
                        var width = Math.Max(area.valueStrings.Select(text => text.Length).OrderByDescending(length => length).FirstOrDefault(), area.header.Length) + 1;
                        // Each cell ends with '|', so a column takes width + 1 characters in
                        // total, as recorded below.
                        Func<string, string> pad = text => text.PadRight(width) + "|";
                        return new
                        {
                            header = pad(area.header.ToUpper()),
                            valueStrings = area.valueStrings.Select(pad).ToArray(),
                            width = width + 1
                        };
                    })
                    .ToArray();

            // total width of all columns
            var sbuilder = new StringBuilder();
            // The line length is the sum of the column widths, matching the length of every row.
            var tableWidth = pairTupleSets.Select(area => area.width).Aggregate(0, (r, i) => r + i);
            var horizLine = new string('-', tableWidth);
            foreach(var header in pairTupleSets.Select(area => area.header).ToArray())
                sbuilder.Append(header);
            sbuilder.AppendLine();
            sbuilder.AppendLine(horizLine);
            // Row index i takes the i-th value of each column, so all columns come from the same
            // records array.
            foreach(var row in nameInstance.Select((record, index) => pairTupleSets.Select(area => area.valueStrings[index]))) { 
                foreach(var cell in row)
                    sbuilder.Append(cell);
                sbuilder.AppendLine();
            }
            sbuilder.AppendLine(horizLine);
            return sbuilder.ToString();
        }


        /// <summary>
        /// Writes a collection of elements as a text table
        /// </summary>
        /// <param name="nameInstance"> elements to write, one row each </param>
        /// <param name="handlerHandle"> whether to include the adhoc column adapters </param>
        public string ExitContext(IEnumerable<T> nameInstance, bool handlerHandle=false)
        {
            // The input is read once into an array, so every column sees the same elements in the
            // same order.
            return ExitContext(nameInstance.ToArray(), ClearComponent(handlerHandle));
        }

        private IEnumerable<GroupAttribute<T>> ClearComponent(bool nameInstance)
        {
            lock(this.nameInstance)
            {
                // With the one-list constructor there are no extras, and asking for them falls
                // back to the predefined columns.
                var adapters = nameInstance ? childOutput ?? handlerHandle : handlerHandle;
                // A copy is returned under the lock so that a later Dispose clearing the lists
                // does not alter a table in progress.
                return adapters.ToArray();
            }
        }

        #region IDISPOSABLE

        public void Dispose()
        {
            CloseDirectory(true);
        }

        private void CloseDirectory(bool nameInstance)
        {
            if(nameInstance)
            {
                // After disposal, tables have no columns, since both lists are emptied.
                lock(this.nameInstance)
                {
                    handlerHandle.Clear();
                    if(childOutput != null)
                        childOutput.Clear();
                }
            }
        }
        #endregion
    }
}
