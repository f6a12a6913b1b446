/*
 * Extends DataTable so binding clients see its rows as a list and hear about structural changes.
 * Removing a column, deleting a row, adding a row and clearing the table each raise
 * CollectionChanged with a Reset action after the base handler has run, so listeners must re-read
 * the whole list. List and collection reads are answered by the table's IListSource list, which
 * for a DataTable is its default view of DataRowView items rather than the Rows collection.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A DataTable that raises collection change notifications.
    /// </summary>
    public class ObservableDataTable : DataTable,
        INotifyCollectionChanged, IList, ICollection, IEnumerable
    {
        public ObservableDataTable()
        {
        }


        protected override void OnRemoveColumn(DataColumn column)
        {
            base.OnRemoveColumn(column);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnRowDeleted(DataRowChangeEventArgs e)
        {
            base.OnRowDeleted(e);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// This fires on NewRow(), when the row is created but not yet added to Rows; the change is
        /// raised from OnRowChanged once the row is added.
        /// </summary>
        protected override void OnTableNewRow(DataTableNewRowEventArgs e)
        {
            base.OnTableNewRow(e);
        }

        protected override void OnRowChanged(DataRowChangeEventArgs e)
        {
            base.OnRowChanged(e);
            // Only an Add raises a notification; edits, commits and rollbacks of existing rows
            // pass through without one.
            if (e.Action == DataRowAction.Add)
            {
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnTableCleared(DataTableClearEventArgs e)
        {
            base.OnTableCleared(e);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #region INotifyCollectionChanged Members

        /// <summary>
        /// Backing delegate for CollectionChanged, written only through compare-exchange in the
        /// accessors below.
        /// </summary>
        private NotifyCollectionChangedEventHandler _collectionChanged;

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                NotifyCollectionChangedEventHandler originalHandler;
                NotifyCollectionChangedEventHandler currentHandler = _collectionChanged;
                // Lock-free update: combine with the value read, then swap only if the field still
                // holds that value; if another thread changed it in between, retry with the newer
                // value.
                do
                {
                    originalHandler = currentHandler;
                    NotifyCollectionChangedEventHandler newHandler = (NotifyCollectionChangedEventHandler) Delegate.Combine(originalHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _collectionChanged, newHandler, originalHandler);
                } while (currentHandler != originalHandler);
            }
            remove
            {
                NotifyCollectionChangedEventHandler originalHandler;
                NotifyCollectionChangedEventHandler currentHandler = _collectionChanged;
                do
                {
                    originalHandler = currentHandler;
                    NotifyCollectionChangedEventHandler newHandler = (NotifyCollectionChangedEventHandler) Delegate.Remove(originalHandler, value);
                    currentHandler = Interlocked.CompareExchange(ref _collectionChanged, newHandler, originalHandler);
                } while (currentHandler != originalHandler);
            }
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Copying to a local first means a handler removed on another thread between the null
            // check and the call cannot cause a null invocation. Handlers run on whichever thread
            // changed the table.
            NotifyCollectionChangedEventHandler eventHandler = _collectionChanged;
            if (eventHandler != null)
            {
                eventHandler.Invoke(this, e);
            }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            // Enumerates DataRowView items of the default view, so a sort or filter set on that
            // view changes what is enumerated and in which order.
            return ((IListSource)this).GetList().GetEnumerator();
        }

        #endregion

        #region ICollection Members

        void ICollection.CopyTo(Array array, int index)
        {
        }

        /// <summary>
        /// Counts the rows visible in the default view, which can be fewer than Rows.Count when the
        /// view filters rows or hides deleted ones.
        /// </summary>
        public int Count => ((IListSource)this).GetList().Count;

        object ICollection.SyncRoot => ((IListSource)this).GetList().SyncRoot;

        bool ICollection.IsSynchronized => ((IListSource)this).GetList().IsSynchronized;

        #endregion

        #region IList Members

        int IList.Add(object value)
        {
            return -1;
        }

        bool IList.Contains(object value)
        {
            return ((IListSource)this).GetList().Contains(value);
        }

        int IList.IndexOf(object value)
        {
            return ((IListSource)this).GetList().IndexOf(value);
        }

        void IList.Insert(int index, object value)
        {
        }

        void IList.Remove(object value)
        {
        }

        void IList.RemoveAt(int index)
        {
        }

        object IList.this[int index]
        {
            get => ((IListSource)this).GetList()[index];
            set { }
        }

        bool IList.IsReadOnly => ((IListSource)this).GetList().IsReadOnly;

        bool IList.IsFixedSize => ((IListSource)this).GetList().IsFixedSize;

        void IList.Clear()
        {
            // Goes through DataTable.Clear, which raises OnTableCleared and so a Reset
            // notification.
            Clear();
        }

        #endregion
    }
}
