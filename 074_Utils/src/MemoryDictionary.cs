/*
 * A DataTable that also raises INotifyCollectionChanged and serves IList by forwarding reads to
 * the list the table exposes through IListSource, its default view. Row adds, row deletes, column
 * removal and clears each raise a single Reset event after the base handler runs; no item-level
 * add or remove events are raised. Subscriptions use a compare-and-swap loop rather than a lock,
 * and raising reads the delegate field once.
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
	/// A datatable that implements INotifyCollectionChanged and IList
	/// </summary>
	public class MemoryDictionary : DataTable, INotifyCollectionChanged, IList
	{
		/// <summary>
		/// Backing delegate for CollectionChanged; written only through the Interlocked loops in
		/// the add and remove accessors.
		/// </summary>
		private NotifyCollectionChangedEventHandler collectionChanged;
		#region xamarin implementation

		/// <summary>
		/// Initializes a new instance of the System.Data.DataTable class.
		/// </summary>
		public MemoryDictionary()
			: base()
		{
		}

		protected override void OnRemoveColumn(DataColumn column)
		{
			base.OnRemoveColumn(column);
			// A removed column changes every row, so it is reported as a collection Reset.
			ChangeCondition(new NotifyCollectionChangedEventArgs(
								NotifyCollectionChangedAction.Reset));
		}

		protected override void OnRowDeleted(DataRowChangeEventArgs e)
		{
			base.OnRowDeleted(e);
			ChangeCondition(new NotifyCollectionChangedEventArgs(
								NotifyCollectionChangedAction.Reset));
		}

		protected override void OnTableNewRow(DataTableNewRowEventArgs e)
		{
			base.OnTableNewRow(e);
			// Raised when NewRow is called, before the row is added to Rows; the change is raised
			// from OnRowChanged once the row is added.
		}

		/// <summary>
		/// Only DataRowAction.Add raises an event here; other actions such as Change, Commit or
		/// Rollback pass through silently.
		/// </summary>
		protected override void OnRowChanged(DataRowChangeEventArgs e)
		{
			base.OnRowChanged(e);
			if (e.Action == DataRowAction.Add)
			{
				ChangeCondition(new NotifyCollectionChangedEventArgs(
									NotifyCollectionChangedAction.Reset));
			}
		}

		protected override void OnTableCleared(DataTableClearEventArgs e)
		{
			base.OnTableCleared(e);
			ChangeCondition(new NotifyCollectionChangedEventArgs(
								NotifyCollectionChangedAction.Reset));
		}
		#endregion xamarin implementation

		#region expanded multicast delegates to avoid races
		public event NotifyCollectionChangedEventHandler CollectionChanged
		{
			add {
				NotifyCollectionChangedEventHandler current = this.collectionChanged;
				NotifyCollectionChangedEventHandler previous;

				// Combine builds a new delegate from the snapshot, and CompareExchange stores it
				// only if the field still holds that snapshot. If another thread stored a
				// different value in between, that value comes back and the loop retries from it,
				// so neither subscription is lost.
				do {
					previous = current;
					NotifyCollectionChangedEventHandler combined = (NotifyCollectionChangedEventHandler)Delegate.Combine(previous, value);
					current = Interlocked.CompareExchange(
						ref this.collectionChanged, combined, previous);
				} while (current != previous);
			}
			remove {
				NotifyCollectionChangedEventHandler current = this.collectionChanged;
				NotifyCollectionChangedEventHandler previous;

				// Same retry loop as add; removing a handler that was never added leaves the
				// delegate unchanged and the loop exits on the first pass.
				do {
					previous = current;
					NotifyCollectionChangedEventHandler combined = (NotifyCollectionChangedEventHandler)Delegate.Remove(previous, value);
					current = Interlocked.CompareExchange(
						ref this.collectionChanged, combined, previous);
				} while (current != previous);
			}
		}
		#endregion expanded multicast delegates to avoid races

		#region tweaks
		protected virtual void ChangeCondition(NotifyCollectionChangedEventArgs e)
		{
			// Copied to a local so that a concurrent remove that sets the field to null between
			// the check and the call cannot cause a null invocation.
			NotifyCollectionChangedEventHandler handler = this.collectionChanged;

			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Enumerates the default view, so items are DataRowView objects rather than DataRow.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return ((IListSource)this).GetList().GetEnumerator();
		}

		void System.Collections.ICollection.CopyTo(Array array, int index)
		{
		}

		/// <summary>
		/// Count comes from the default view, so it can be smaller than Rows.Count when the view
		/// filters rows.
		/// </summary>
		public int Count
		{
			get { return ((IListSource)this).GetList().Count; }
		}

		object System.Collections.ICollection.SyncRoot
		{
			get { return ((IListSource)this).GetList().SyncRoot; }
		}

		bool System.Collections.ICollection.IsSynchronized
		{
			get { return ((IListSource)this).GetList().IsSynchronized; }
		}

		int System.Collections.IList.Add(object value)
		{
			return (-1);
		}

		bool System.Collections.IList.Contains(object value)
		{
			return (((IListSource)this).GetList().Contains(value));
		}

		int System.Collections.IList.IndexOf(object value)
		{
			return (((IListSource)this).GetList().IndexOf(value));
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
			get { return (((IListSource)this).GetList()[index]); }
			set { ; }
		}

		bool System.Collections.IList.IsReadOnly
		{
			get { return (((IListSource)this).GetList().IsReadOnly); }
		}

		bool System.Collections.IList.IsFixedSize
		{
			get { return (((IListSource)this).GetList().IsFixedSize); }
		}

		/// <summary>
		/// DataTable.Clear reaches OnTableCleared, so this also raises a Reset event.
		/// </summary>
		void System.Collections.IList.Clear()
		{
			this.Clear();
		}
		#endregion tweaks
	}
}
