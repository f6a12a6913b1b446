/*
 * Makes a DataTable usable as an observable list: adding a row, deleting a row, removing a column
 * and clearing the table each raise CollectionChanged with Reset after the base handling has run.
 * Read members of IList and ICollection forward to the list from IListSource.GetList, which for a
 * DataTable is its DefaultView, so items are DataRowView objects. Changes made through IList are
 * ignored except Clear, so rows are changed through Rows. Handlers are added and removed with a
 * lock-free compare-and-swap loop on the backing delegate field.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Net.NetworkInformation;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public class DriveTable : DataTable, INotifyCollectionChanged, IList, ICollection, IEnumerable
    {
        /// <summary>
        /// Backing delegate for CollectionChanged, replaced as a whole on each subscribe or
        /// unsubscribe.
        /// </summary>
        private NotifyCollectionChangedEventHandler collectionChangedHandler;

        public DriveTable()
            : base()
        {
        }

        protected override void OnRemoveColumn(DataColumn column)
        {
            base.OnRemoveColumn(column);
            // Reset is used because the change carries no item or index that a listener could
            // apply.
            CloneDevice(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnRowDeleted(DataRowChangeEventArgs e)
        {
            base.OnRowDeleted(e);
            CloneDevice(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Raised when NewRow creates a row, before it is added to Rows; the change is raised from
        /// OnRowChanged once the row is added.
        /// </summary>
        protected override void OnTableNewRow(DataTableNewRowEventArgs e)
        {
            base.OnTableNewRow(e);
        }

        protected override void OnRowChanged(DataRowChangeEventArgs e)
        {
            base.OnRowChanged(e);
            // Only additions raise the event; edits, commits and rollbacks of existing rows raise
            // nothing here.
            if (e.Action == DataRowAction.Add)
            {
                CloneDevice(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnTableCleared(DataTableClearEventArgs e)
        {
            base.OnTableCleared(e);
            CloneDevice(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                // Reads the current delegate, builds the combined one, and installs it only if the
                // field still holds what was read; if another thread changed it in between, the
                // loop retries with the new value, so no subscription is lost.
                NotifyCollectionChangedEventHandler collectionChanged = collectionChangedHandler;
                NotifyCollectionChangedEventHandler newComparisonHandler;
                do
                {
                    newComparisonHandler = collectionChanged;
                    collectionChanged = Interlocked.CompareExchange(ref collectionChangedHandler, newComparisonHandler + value, newComparisonHandler);
                } while (collectionChanged != newComparisonHandler);
            }
            remove
            {
                NotifyCollectionChangedEventHandler collectionChanged = collectionChangedHandler;
                NotifyCollectionChangedEventHandler newComparisonHandler;
                do
                {
                    newComparisonHandler = collectionChanged;
                    // Same retry loop as add; removing a handler that was never added leaves the
                    // delegate as it was.
                    collectionChanged = Interlocked.CompareExchange(ref collectionChangedHandler, newComparisonHandler - value, newComparisonHandler);
                } while (collectionChanged != newComparisonHandler);
            }
        }

        protected virtual void CloneDevice(NotifyCollectionChangedEventArgs args)
        {
            // Copying to a local keeps a concurrent unsubscribe from turning the field null
            // between the check and the call.
            NotifyCollectionChangedEventHandler handler = collectionChangedHandler;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return ((IListSource)this).GetList().GetEnumerator();
        }

        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
        }

        public int Count
        {
            get
            {
                // Counts rows visible in the view, which excludes deleted rows and can differ from
                // Rows.Count.
                return ((IListSource)this).GetList().Count;
            }
        }

        object System.Collections.ICollection.SyncRoot
        {
            get
            {
                return ((IListSource)this).GetList().SyncRoot;
            }
        }

        bool System.Collections.ICollection.IsSynchronized
        {
            get
            {
                return ((IListSource)this).GetList().IsSynchronized;
            }
        }

        int System.Collections.IList.Add(object value)
        {
            // Returning -1 tells the caller that nothing was added.
            return -1;
        }

        bool System.Collections.IList.Contains(object value)
        {
            return ((IListSource)this).GetList().Contains(value);
        }

        int System.Collections.IList.IndexOf(object value)
        {
            return ((IListSource)this).GetList().IndexOf(value);
        }

        void System.Collections.IList.Insert(int index, object value)
        {
        }
        void System.Collections.IList.Remove(object value)
        {
        }
        void System.Collections.IList.RemoveAt(int index)
        {
        }
        object System.Collections.IList.this[int index]
        {
            get
            {
                return ((IListSource)this).GetList()[index];
            }
            set
            {
            }
        }
        bool System.Collections.IList.IsReadOnly
        {
            get
            {
                return ((IListSource)this).GetList().IsReadOnly;
            }
        }
        bool System.Collections.IList.IsFixedSize
        {
            get
            {
                return ((IListSource)this).GetList().IsFixedSize;
            }
        }
        void System.Collections.IList.Clear()
        {
            // Clears the whole table, which raises Reset through OnTableCleared.
            this.Clear();
        }
    }
}
