/*
 * Extends DataTable to raise INotifyCollectionChanged when a row is added, deleted or cleared or a
 * column is removed, and always reports the change as a Reset, never as item details. The IList
 * and ICollection members read through the table's default view, obtained from
 * IListSource.GetList. Every IList write except Clear does nothing.
 */
namespace PRIRORA.UtilsLib {

    using System;
    using System.Collections;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Data;
    using System.Threading;

    public class ObservableDataTable : DataTable, INotifyCollectionChanged, IList, ICollection, IEnumerable {

        #region Fields

        /// <summary>
        /// Backing delegate for CollectionChanged; the event accessors change it without locks, and
        /// OnCollectionChanged reads it.
        /// </summary>
        private NotifyCollectionChangedEventHandler collectionChanged;

        #endregion

        #region Constructors

        public ObservableDataTable() {
        }

        #endregion

        #region Methods

        protected override void OnRemoveColumn(DataColumn column) {
            base.OnRemoveColumn(column);
            // Removing a column changes the shape of every row, so a Reset is the only change that
            // can be reported.
            this.OnCollectionChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnRowDeleted(DataRowChangeEventArgs e) {
            base.OnRowDeleted(e);
            // A Reset carries no row or index, so listeners must read the whole list again after a
            // deletion.
            this.OnCollectionChanged(
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Fires when NewRow creates a row, before the row is added to the table; the change is
        /// reported from OnRowChanged once the row is actually added.
        /// </summary>
        protected override void OnTableNewRow(DataTableNewRowEventArgs e) {
            base.OnTableNewRow(e);
        }

        protected override void OnRowChanged(DataRowChangeEventArgs e) {
            base.OnRowChanged(e);
            // Only Add is reported; edits, commits and rollbacks also pass through OnRowChanged
            // but raise nothing.
            if (e.Action == DataRowAction.Add) {
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnTableCleared(DataTableClearEventArgs e) {
            base.OnTableCleared(e);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged {
            add {
                // The add accessor reads the current delegate and builds a combined one.
                // CompareExchange stores it only if the field still holds what was read. If
                // another thread changed the field in the meantime, x receives the newer delegate
                // and the loop retries with it.
                NotifyCollectionChangedEventHandler handler, x = this.collectionChanged;
                do {
                    handler = x;
                    var y = (NotifyCollectionChangedEventHandler)Delegate.Combine(handler, value);
                    x = Interlocked.CompareExchange(ref this.collectionChanged, y, handler);
                }
                while (x != handler);
            }
            remove {
                NotifyCollectionChangedEventHandler handler, x = this.collectionChanged;
                do {
                    handler = x;
                    // Removal uses the same retry loop; removing a handler that was never added
                    // leaves the delegate as it was.
                    var y = (NotifyCollectionChangedEventHandler)Delegate.Remove(handler, value);
                    x = Interlocked.CompareExchange(ref this.collectionChanged, y, handler);
                }
                while (x != handler);
            }
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs args) {
            // Copying the field to a local first means that a handler removed on another thread
            // after the null check cannot leave a null to invoke.
            var eventInstance = this.collectionChanged;
            if (eventInstance != null) {
                eventInstance(this, args);
            }
        }

        public IEnumerator GetEnumerator() {
            // Enumerates the default view, so the items are DataRowView objects, not DataRow
            // objects.
            return ((IListSource)this).GetList().GetEnumerator();
        }

        void ICollection.CopyTo(Array array, int index) {
        }

        public int Count {
            get {
                // Counts the rows of the view, so the result follows the view's row filter and row
                // state filter rather than Rows.Count.
                return ((IListSource)this).GetList().Count;
            }
        }

        object ICollection.SyncRoot {
            get {
                return ((IListSource)this).GetList().SyncRoot;
            }
        }

        bool ICollection.IsSynchronized {
            get {
                return ((IListSource)this).GetList().IsSynchronized;
            }
        }

        int IList.Add(object value) {
            return -1;
        }

        bool IList.Contains(object value) {
            return ((IListSource)this).GetList().Contains(value);
        }

        int IList.IndexOf(object value) {
            return ((IListSource)this).GetList().IndexOf(value);
        }

        void IList.Insert(int index, object value) {
        }

        void IList.Remove(object value) {
        }

        void IList.RemoveAt(int index) {
        }

        object IList.this[int index] {
            get {
                return ((IListSource)this).GetList()[index];
            }
            set {
            }
        }

        bool IList.IsReadOnly {
            get {
                return ((IListSource)this).GetList().IsReadOnly;
            }
        }

        bool IList.IsFixedSize {
            get {
                return ((IListSource)this).GetList().IsFixedSize;
            }
        }

        void IList.Clear() {
            // Clear is the only IList write that reaches the table; base.Clear ends in
            // OnTableCleared, which raises the Reset.
            base.Clear();
        }

#endregion
    }
}
