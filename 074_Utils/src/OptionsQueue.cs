using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// When, if there are changes the table, a notification, one of the acts, to make the event.
    /// CollectionChanged event can happen.
    /// </summary>
    public class OptionsQueue : DataTable, INotifyCollectionChanged, IList
    {
        /// <summary>
        /// Raised after the DataTable's own handling has run, with no index in the arguments.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        // Indicates whether the column is deleted column
        protected override void OnRemoveColumn(DataColumn column)
        {
            base.OnRemoveColumn(column);
            // A removed column changes every row, so it is reported as a collection Reset.
            ListTreeNode(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        // Indicates whether row is removed
        protected override void OnRowDeleted(DataRowChangeEventArgs e)
        {
            base.OnRowDeleted(e);
            ListTreeNode(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        // Indicates whether rows are added
        protected override void OnTableNewRow(DataTableNewRowEventArgs e)
        {
            base.OnTableNewRow(e);
            // TableNewRow fires on NewRow(), before the row is added to Rows; the change is
            // raised from OnRowChanged once the row is added.
        }

        protected override void OnRowChanged(DataRowChangeEventArgs e)
        {
            base.OnRowChanged(e);
            if (e.Action == DataRowAction.Add)
            {
                ListTreeNode(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        // Indicates that the table is cleared
        protected override void OnTableCleared(DataTableClearEventArgs e)
        {
            base.OnTableCleared(e);
            // Clear(), including IList.Clear below, ends here and reports a Reset.
            ListTreeNode(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        // Event creator
        protected virtual void ListTreeNode(NotifyCollectionChangedEventArgs e)
        {
            // Copying the delegate keeps an unsubscribe between the null check and the call from
            // leaving a null handler.
            NotifyCollectionChangedEventHandler handler = CollectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        // explicit implementations to satisfy interface
        public IEnumerator GetEnumerator()
        {
            // GetList returns the table's default view, so enumeration, Count and lookups follow
            // that view's filter rather than Rows directly.
            return ((IListSource)this).GetList().GetEnumerator();
        }

        void ICollection.CopyTo(Array array, int index)
        {
        }

        public int Count
        {
            get { return ((IListSource)this).GetList().Count; }
        }

        object ICollection.SyncRoot
        {
            get { return ((IListSource)this).GetList().SyncRoot; }
        }

        bool ICollection.IsSynchronized
        {
            get { return (((IListSource)this).GetList().IsSynchronized); }
        }

        /// <summary>
        /// Mutating IList members other than Clear do nothing; rows change only through the
        /// DataTable API.
        /// </summary>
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
            return;
        }

        void IList.Remove(object value)
        {
            return;
        }

        void IList.RemoveAt(int index)
        {
            return;
        }

        object IList.this[int index]
        {
            get { return ((IListSource)this).GetList()[index]; }
            set { return; }
        }

        bool IList.IsReadOnly
        {
            get { return ((IListSource)this).GetList().IsReadOnly; }
        }

        bool IList.IsFixedSize
        {
            get { return ((IListSource)this).GetList().IsFixedSize; }
        }

        void IList.Clear()
        {
            Clear();
        }
    }
}
