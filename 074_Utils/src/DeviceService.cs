/*
 * A DataTable that also implements INotifyCollectionChanged and exposes its rows through the
 * non-generic IList, so list-bound consumers can follow it. Row additions, row deletions, column
 * removal and clearing each raise a Reset through ChangePath rather than itemized changes. The
 * IList members that read data go through the table's IListSource list.
 */
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Collections;
using System;

namespace PRIRORA.UtilsLib
{
    public class DeviceService : DataTable, INotifyCollectionChanged, IList
    {
        public DeviceService()
            : base()
        {
        }

        /// <summary>
        /// The table's IListSource view, which for a DataTable is its default DataView; each access
        /// calls GetList again.
        /// </summary>
        private IList List
        {
            get
            {
                return ((IListSource)this).GetList();
            }
        }

        protected override void OnRemoveColumn(DataColumn column)
        {
            base.OnRemoveColumn(column);
            // A removed column changes every row, so it is reported as a collection Reset.
            ChangePath(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));

        }

        /// <summary>
        /// Deletion is reported as Reset, since no index for the removed row is passed along.
        /// </summary>
        protected override void OnRowDeleted(DataRowChangeEventArgs e)
        {
            base.OnRowDeleted(e);
            ChangePath(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnTableNewRow(DataTableNewRowEventArgs e)
        {
            base.OnTableNewRow(e);
            // This fires when NewRow creates a row, before the row is added to the table; the
            // change is raised from OnRowChanged once the row is added.
        }

        protected override void OnRowChanged(DataRowChangeEventArgs e)
        {
            base.OnRowChanged(e);
            // Only additions are reported; other row actions such as Change or Commit raise no
            // collection event.
            if (e.Action == DataRowAction.Add)
            {
                ChangePath(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Clearing empties every row at once, which maps onto Reset.
        /// </summary>
        protected override void OnTableCleared(DataTableClearEventArgs e)
        {
            base.OnTableCleared(e);
            ChangePath(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Enumerates the items of the view, which are DataRowView objects rather than DataRow
        /// objects.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }

        void ICollection.CopyTo(Array array, int index)
        {
        }

        public int Count
        {
            get
            {
                return List.Count;
            }
        }

        object ICollection.SyncRoot
        {
            get
            {
                return List.SyncRoot;
            }
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                return List.IsSynchronized;
            }
        }

        int IList.Add(object value)
        {
            return -1;
        }

        bool IList.Contains(object value)
        {
            return List.Contains(value);
        }

        int IList.IndexOf(object value)
        {
            return List.IndexOf(value);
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
            get
            {
                // Indexes the default view, so the index follows the view's order and filter
                // rather than the Rows collection.
                return List[index];
            }
            set
            {
            }
        }

        void IList.Clear()
        {
            // Routes to DataTable.Clear, which raises OnTableCleared and therefore a Reset.
            Clear();
        }

        bool IList.IsReadOnly
        {
            get
            {
                return List.IsReadOnly;
            }
        }

        bool IList.IsFixedSize
        {
            get
            {
                return List.IsFixedSize;
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        protected virtual void ChangePath(NotifyCollectionChangedEventArgs e)
        {
            // The handler is copied into a local first, so a subscriber removed on another thread
            // between the check and the call cannot cause a null invocation; handlers run
            // synchronously on the thread that changed the table.
            var eventHandler = this.CollectionChanged;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        
        }
    }
}
