/*
 * Extends a DataTable so that it also behaves as a non-generic list and raises CollectionChanged
 * notifications. Each row add, row deletion, column removal and table clear raises one Reset event
 * through DisposeAspect, which invokes the delegate chain held in collectionChanged. The read
 * members of IList and ICollection forward to the list that the table's own IListSource
 * implementation returns, so enumeration, Count, Contains, IndexOf and the indexer all use that
 * list rather than Rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

namespace PRIRORA.UtilsLib
{
    public class ActionTree
        : DataTable, INotifyCollectionChanged, IList, ICollection, IEnumerable
    {
        protected override void OnRemoveColumn(DataColumn column)
        {
            base.OnRemoveColumn(column);
            // A removed column changes the shape of every row, so the change is reported as Reset
            // rather than as an item-level change.
            DisposeAspect(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnRowDeleted(DataRowChangeEventArgs e)
        {
            base.OnRowDeleted(e);
            DisposeAspect(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// DataTable raises this when NewRow creates a row, still detached from Rows; the change
        /// is raised from OnRowChanged once the row is added.
        /// </summary>
        protected override void OnTableNewRow(DataTableNewRowEventArgs e)
        {
            base.OnTableNewRow(e);
        }

        protected override void OnRowChanged(DataRowChangeEventArgs e)
        {
            base.OnRowChanged(e);
            // Only Add raises the event here; changes, commits and rollbacks pass through
            // silently, and deletions are reported by OnRowDeleted instead.
            if (e.Action == DataRowAction.Add)
            {
                DisposeAspect(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        protected override void OnTableCleared(DataTableClearEventArgs e)
        {
            base.OnTableCleared(e);
            DisposeAspect(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        #region Implementation of INotifyCollectionChanged

        /// <summary>
        /// Holds the combined handler chain; it is replaced as a whole by the event accessors below
        /// rather than changed in place, because delegates are immutable.
        /// </summary>
        private NotifyCollectionChangedEventHandler collectionChanged;
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                NotifyCollectionChangedEventHandler handler;
                NotifyCollectionChangedEventHandler orig;
                // Lock-free subscribe: combine the current chain with the new handler, then
                // publish it only if the field still holds the chain it was built from. If another
                // thread swapped the field in between, CompareExchange returns that newer chain
                // and the loop retries against it.
                var temp = collectionChanged;
                do
                {
                    orig = temp;
                    handler = (NotifyCollectionChangedEventHandler) Delegate.Combine(orig, value);
                    temp = Interlocked.CompareExchange(ref collectionChanged, handler, orig);
                }
                while (temp != orig);
            }
            remove
            {
                NotifyCollectionChangedEventHandler handler;
                NotifyCollectionChangedEventHandler orig;
                var temp = collectionChanged;
                do
                {
                    orig = temp;
                    // Delegate.Remove drops the last matching occurrence; if value is not
                    // subscribed it returns orig unchanged, so the exchange succeeds and the loop
                    // ends after one pass.
                    handler = (NotifyCollectionChangedEventHandler)Delegate.Remove(orig, value);
                    temp = Interlocked.CompareExchange(ref collectionChanged, handler, orig);
                }
                while (temp != orig);
            }
        }

        #endregion

        protected virtual void DisposeAspect(NotifyCollectionChangedEventArgs args)
        {
            // Reading the field into a local first means a concurrent unsubscribe cannot make it
            // null between the check and the call.
            NotifyCollectionChangedEventHandler temp = this.collectionChanged;
            if (temp != null)
            {
                temp(this, args);
            }
        }

        #region Implementation of IEnumerable

        public IEnumerator GetEnumerator()
        {
            // Enumerates the IListSource list, so consumers of this enumerator see the same items
            // that Count and the indexer report.
            return ((IListSource) this).GetList().GetEnumerator();
        }

        #endregion

        #region Implementation of ICollection

        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
        }

        public int Count
        {
            get
            {
                return ((IListSource) this).GetList().Count;
            }
        }

        object System.Collections.ICollection.SyncRoot
        {
            get { return ((IListSource)this).GetList().SyncRoot; }
        }

        bool System.Collections.ICollection.IsSynchronized
        {
            get { return ((IListSource) this).GetList().IsSynchronized; }
        }

        #endregion

        #region Implementation of IList

        int System.Collections.IList.Add(object value)
        {
            return -1;
        }

        bool IList.Contains(object value)
        {
            return ((IListSource) this).GetList().Contains(value);
        }

        int IList.IndexOf(object value)
        {
            return ((IListSource) this).GetList().IndexOf(value);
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

        object IList.this[int index]
        {
            get
            {
                // Reads go through the same IListSource list, so index values match those returned
                // by IndexOf.
                return ((IListSource) this).GetList()[index];
            }
            set
            {
            }
        }

        bool System.Collections.IList.IsReadOnly
        {
            get { return ((IListSource) this).GetList().IsReadOnly; }
        }

        bool System.Collections.IList.IsFixedSize
        {
            get { return ((IListSource) this).GetList().IsFixedSize; }
        }

        void System.Collections.IList.Clear()
        {
            // Calls DataTable.Clear, which runs OnTableCleared and so raises the Reset
            // notification.
            Clear();
        }

        #endregion
    }
}
