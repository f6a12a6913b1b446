/*
 * Keeps a list of items of type T and the index of the selected one, and presents them to displays
 * as a list of strings plus a selected index. UpdateItemList replaces the list, stores the
 * selection without sending it, then calls PrepareAgain so that CollatePrepareData converts each
 * item through GetStringForItem. Input from a display carries a new index: UpdateSelectedItem
 * stores it and sets the output validity, and if the index is in range ProcessNewSelectedItem
 * receives the item, which by default echoes the index back to displays. Every read and write of
 * the list and index happens under listLocker.
 */
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// A class that stores a list of selectable items, typically used for combo boxes
    /// </summary>
    /// <typeparam name="T">The type of items in the selectable list</typeparam>
    public abstract class SelectableItemListAssignerFunction<T> : DisableableAssignerFunction
    {
        // ReSharper disable once MemberCanBePrivate.Global
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource($"{nameof(SelectableItemListAssignerFunction<object>)}{typeof(T)}", SourceLevels.Warning);

        /// <summary>
        /// Guards itemList and selectedIndex together, so a reader sees an index and a list that
        /// belong to each other.
        /// </summary>
        private readonly object listLocker = new object();
        private readonly List<T> itemList = new List<T>();
        /// <summary>
        /// Can hold an out-of-range value; readers check it against the list count before using it.
        /// </summary>
        private int selectedIndex;

        /// <summary>
        /// The base gets a null initial value; the list and selection are set by UpdateItemList at
        /// the end of the constructor.
        /// </summary>
        protected SelectableItemListAssignerFunction(string name, AssignerRegularity regularity, int regular, int index,
            T[] itemList = null, int selectedIndex = 0, string[] legends = null)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSelectableStringList, null, InputValidity.InputValid, OutputValidity.OutputValid)
        {
            if (legends != null)
            {
                // add some legends
                AddLegends(legends);
            }

            // store the list and send
            itemList ??= Array.Empty<T>();
            // A null array is replaced by an empty one first, so the list starts empty and the
            // initial selection is stored without being sent to displays on its own.
            UpdateItemList(itemList, selectedIndex);
        }

        /// <summary>
        /// Returns false, with item left at default, when the index is negative or not below the
        /// count, for example index 3 with 3 items.
        /// </summary>
        private bool TryGetSelectedItem(out T item)
        {
            item = default;
            lock (listLocker)
            {
                var cnt = this.itemList.Count;

                // filter for within range
                var wantedItem = selectedIndex >= 0 && selectedIndex < cnt;
                if (wantedItem)
                {
                    item = this.itemList[selectedIndex];
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// A null sequence leaves the list empty. The lock is released before UpdateSelectedItem,
        /// which takes it again itself. PrepareAgain then delivers the new list and index together.
        /// </summary>
        public void UpdateItemList(IEnumerable<T> itemList, int selectedIndex = 0)
        {
            lock (listLocker)
            {
                this.itemList.Clear();
                if (itemList != null)
                {
                    this.itemList.AddRange(itemList);
                }
            }

            UpdateSelectedItem(selectedIndex, true);
            PrepareAgain();
        }

        /// <summary>
        /// The index is stored even when it is out of range. Validity holds only when the index is
        /// at least 0 and below the count, so an empty list or an index of -1 makes the output
        /// invalid.
        /// </summary>
        protected void UpdateSelectedItem(int newSelectedIndex, bool skipSendToDisplay = false)
        {
            bool valid;
            lock (listLocker)
            {
                selectedIndex = newSelectedIndex;

                var cnt = itemList.Count;
                bool wantedValue = newSelectedIndex >= 0 && newSelectedIndex < cnt;
                valid = cnt > 0 && wantedValue;
            }

            // PrepareAgainNoDisplay runs only when SetOutputValidity returns true.
            if (SetOutputValidity(valid ? OutputValidity.OutputValid : OutputValidity.OutputInvalid, false))
            {
                PrepareAgainNoDisplay();
            }

            s_trace.TraceEvent(TraceEventType.Verbose, $"{Name} Selected index {newSelectedIndex}. Validity {valid}");

            if (!skipSendToDisplay)
            {
                // update selection list in linked displays
                SendToDisplays(new SelectableItemListValueEventArgs(newSelectedIndex));
            }
        }

        /// <summary>
        /// Process the input
        /// </summary>
        // ReSharper disable once ParameterHidesMember
        protected internal override void Input(ValueEventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Verbose, $"{Name} Input got input {e}");

            // Arguments of any other type are logged and ignored, leaving the selection unchanged.
            if (e is not SelectableItemListValueEventArgs stringListE)
            {
                s_trace.TraceEvent(TraceEventType.Warning, $"{Name} Expecting to get SelectableStringListValueEventArgs, received {e}.");
                return;
            }

            // update the local index
            UpdateSelectedItem(stringListE.SelectedStringIndex, true);

            // try to fire processing of the update,
            // the new item should be the same as the selectedIndex 
            // but we'll just get it again from the list,
            // this way we don't have a second copy of the locking code here
            if (TryGetSelectedItem(out var selectedItem))
            {
                // Reached only for an in-range index; an out-of-range index is still stored, but
                // no item is processed.
                ProcessNewSelectedItem(selectedItem);
            }
        }

        /// <summary>
        /// The default ignores the item passed in and sends the stored index, read under the lock.
        /// </summary>
        protected virtual void ProcessNewSelectedItem(T newSelectedItem)
        {
            int selectedIndexA;
            lock (listLocker)
            {
                selectedIndexA = selectedIndex;
            }

            s_trace.TraceEvent(TraceEventType.Verbose, $"{Name} Sending index {selectedIndexA}");

            SendToDisplays(new SelectableItemListValueEventArgs(selectedIndexA));
        }

        /// <summary>
        /// Used for each item when building the display string list; the default is ToString.
        /// </summary>
        protected virtual string GetStringForItem(T item) => item.ToString();

        protected override void CollatePrepareData()
        {
            // An existing PrepareData is reused, so a subclass can supply its own object first.
            PrepareData ??= new SelectableItemListPrepareArgs();

            var slpargs = PrepareData as SelectableItemListPrepareArgs;

            List<string> stringList;
            int selectedIndexB;

            lock (listLocker)
            {
                // The strings and the index are taken under one lock so they match; the resulting
                // list is a new snapshot that is assigned after the lock is released.
                stringList = itemList.Select(ItemToString).ToList();
                selectedIndexB = selectedIndex;
            }

            slpargs.StringList = stringList;
            slpargs.SelectedStringIndex = selectedIndexB;

            s_trace.TraceEvent(TraceEventType.Verbose, $"{Name} Prepare selecting index {selectedIndexB}");

            base.CollatePrepareData();
        }

        private string ItemToString(T item) => GetStringForItem(item);
    }
}
