/*
 * DataTable that also serves as a bindable list. It raises CollectionChanged with a Reset action
 * whenever a column is removed, a row is added or deleted, or the table is cleared. IList and
 * ICollection reads are answered through the table's IListSource view. Every notification is
 * Reset, so listeners must re-read the whole list rather than apply incremental changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PRIRORA.UtilsLib
{
	public class EmulatorAttribute : DataTable, INotifyCollectionChanged, IList, IEnumerable
	{
		public EmulatorAttribute() { }
		protected override void OnRemoveColumn(DataColumn column)
		{
			base.OnRemoveColumn(column);
            PublishDirectory(new NotifyCollectionChangedEventArgs(
				NotifyCollectionChangedAction.Reset));
		}
		protected override void OnRowDeleted(DataRowChangeEventArgs e)
		{
			base.OnRowDeleted(e);
			PublishDirectory(new NotifyCollectionChangedEventArgs(
				NotifyCollectionChangedAction.Reset));
		}
		/// <summary>
		/// Fires when NewRow creates a row, before that row is added to Rows; the change is raised
		/// from OnRowChanged once the row is added.
		/// </summary>
		protected override void OnTableNewRow(DataTableNewRowEventArgs e)
		{
			base.OnTableNewRow(e);
		}
		protected override void OnRowChanged(DataRowChangeEventArgs e)
		{
			base.OnRowChanged(e);
			// Only additions raise a notification here; edits to values in existing rows do not.
			if (e.Action == DataRowAction.Add)
			{
				PublishDirectory(new NotifyCollectionChangedEventArgs(
					NotifyCollectionChangedAction.Reset));
			}
		}
		protected override void OnTableCleared(DataTableClearEventArgs e)
		{
			base.OnTableCleared(e);
			PublishDirectory(new NotifyCollectionChangedEventArgs(
				NotifyCollectionChangedAction.Reset));
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;
		protected virtual void PublishDirectory(NotifyCollectionChangedEventArgs element)
		{
			NotifyCollectionChangedEventHandler key = CollectionChanged;
			if (key != null)
				key(this, element);
		}
		
		/// <summary>
		/// Enumerates the items of the list view, which for a DataTable are DataRowView objects,
		/// not DataRow objects.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return ((IListSource) this).GetList().GetEnumerator();
		}
		/// <summary>
		/// Copies nothing into the given array.
		/// </summary>
		void ICollection.CopyTo(Array array, int index) {}
		
		/// <summary>
		/// Counts what the view shows, so deleted rows are not included.
		/// </summary>
		public int Count
		{
			get
			{
				return ((IListSource) this).GetList().Count;
			}
		}
		object ICollection.SyncRoot
		{
			get
			{
				return ((IListSource) this).GetList().SyncRoot;
			}
		}
		bool ICollection.IsSynchronized
		{
			get
			{
				return ((IListSource) this).GetList().IsSynchronized;
			}
		}
		/// <summary>
		/// Add through IList returns -1 and changes nothing. Insert, Remove, RemoveAt and the
		/// indexer setter are ignored in the same way. Rows must be added through the DataTable
		/// API, which raises the notification.
		/// </summary>
		int IList.Add(object value)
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
		void IList.Insert(int index, object value) {}
		void IList.Remove(object value) {}
		void IList.RemoveAt(int index) {}
		object IList.this[int index]
		{
			get
			{
				return ((IListSource) this).GetList()[index];
			}
			set
			{}
		}
		bool IList.IsReadOnly
		{
			get
			{
				return ((IListSource) this).GetList().IsReadOnly;
			}
		}
		bool IList.IsFixedSize
		{
			get
			{
				return ((IListSource) this).GetList().IsFixedSize;
			}
		}
		/// <summary>
		/// The only IList member that changes the table. It raises Reset through OnTableCleared.
		/// </summary>
		void IList.Clear()
		{
			Clear();
		}
	}
}
