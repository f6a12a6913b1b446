/*
 * Extends DataTable so that binding code can watch it as a collection. Removing a column, deleting
 * a row, adding a row or clearing the table each raises CollectionChanged with a Reset action. The
 * IList members read through the list the table exposes as an IListSource. The writing members
 * add, insert or remove nothing; only Clear forwards to the table.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;

namespace PRIRORA.UtilsLib
{
    public class IconEditor : DataTable, INotifyCollectionChanged, IList
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected override void OnRemoveColumn(DataColumn column)
        {
            base.OnRemoveColumn(column);
            // A Reset action tells listeners to reread everything rather than apply an itemised
            // change.
            RemoveToolbox(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnRowDeleted(DataRowChangeEventArgs e)
        {
            base.OnRowDeleted(e);
            RemoveToolbox(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnTableNewRow(DataTableNewRowEventArgs e)
        {
            base.OnTableNewRow(e);
            // Fires when NewRow creates a row, before it is added to Rows; the change is raised
            // from OnRowChanged once the row is added.
        }

        protected override void OnRowChanged(DataRowChangeEventArgs e)
        {
            base.OnRowChanged(e);
            // Only additions raise the event. Edits, commits and rollbacks pass through the base
            // handler alone.
            if (e.Action == DataRowAction.Add)
            {
                RemoveToolbox(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnTableCleared(DataTableClearEventArgs e)
        {
            base.OnTableCleared(e);
            RemoveToolbox(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Virtual, so a derived table can change or suppress how the event is raised.
        /// </summary>
        protected virtual void RemoveToolbox(NotifyCollectionChangedEventArgs e) => CollectionChanged?.Invoke(this, e);

        /// <summary>
        /// For a DataTable, the IListSource list is its default view. Count, the indexer, IndexOf
        /// and Contains therefore reflect that view rather than the Rows collection directly.
        /// </summary>
        private IList List => ((IListSource)this).GetList();

        public IEnumerator GetEnumerator() => List.GetEnumerator();

        void ICollection.CopyTo(Array array, int index) { }

        public int Count => List.Count;

        object ICollection.SyncRoot => List.SyncRoot;

        bool ICollection.IsSynchronized => List.IsSynchronized;

        /// <summary>
        /// Returns -1 and adds nothing. Rows have to be added through the DataTable API, which
        /// raises the Reset event from OnRowChanged.
        /// </summary>
        int IList.Add(object value) => -1;

        bool IList.Contains(object value) => List.Contains(value);

        int IList.IndexOf(object value) => List.IndexOf(value);

        void IList.Insert(int index, object value) { }

        void IList.Remove(object value) { }

        void IList.RemoveAt(int index) { }

        object IList.this[int index]
        {
            get => List[index];
            set { }
        }

        bool IList.IsReadOnly => List.IsReadOnly;

        bool IList.IsFixedSize => List.IsFixedSize;

        /// <summary>
        /// Forwards to DataTable.Clear, which reaches OnTableCleared and raises the Reset event.
        /// </summary>
        void IList.Clear() => Clear();
    }
}
