using System;
using System.Collections.Generic;


namespace PRIRORA.DanteDotNet
{

	/// <summary>
	/// Provides the ability to map network handles to managed objects.
	/// </summary>
	/// <typeparam name="TFlow">The type of the managed flow objects.</typeparam>
	internal class HandleMap<TFlow> where TFlow : SolteRen.Routing.Flow
	{
		#region Delegates

		/// <summary>
		/// Map from <see cref="IntPtr"/> to <typeparamref name="TFlow"/>.
		/// </summary>
		/// <param name="flowHandle">The network handle of the flow.</param>
		/// <returns>The managed object for the network handle.</returns>
		public delegate TFlow MapHandleToObject(nint flowHandle);

		/// <summary>
		/// Gets the element at specific index in the collection.
		/// </summary>
		/// <param name="index">The zero-based index of the element to get.</param>
		/// <returns>The system <see cref="IntPtr"/> representation of the element at the specified index.</returns>
		public delegate nint GetItem(ushort index);

		/// <summary>
		/// Gets the number of elements in the collection.
		/// </summary>
		/// <returns>The number of elements in the collection.</returns>
		public delegate ushort GetCount();
		#endregion


		#region Fields

		/// <summary>
		/// Gets the get count method wrapper.
		/// </summary>
		private readonly GetCount getCount;

		/// <summary>
		/// Gets the get item method wrapper.
		/// </summary>
		private readonly GetItem getItem;

		/// <summary>
		/// Gets the map handle to object method wrapper.
		/// </summary>
		private readonly MapHandleToObject mapHandleToObject;

		/// <summary>
		///  Gets the dictionary of managed objects keyed by their index in the network collection.
		/// </summary>
		private Dictionary<uint, TFlow> items = new Dictionary<uint, TFlow>();

		/// <summary>
		/// Provides thread synchronisation for the clear and update methods.
		/// </summary>
		private readonly object syncRoot = new object();

		#endregion


		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="HandleMap{TFlow}"/>.
		/// </summary>
		/// <param name="getCount">The <see cref="GetCount"/> callback.</param>
		/// <param name="getItem">The <see cref="GetItem"/> callback.</param>
		/// <param name="mapHandleToObject">The <see cref="MapHandleToObject"/> callback.</param>
		public HandleMap(GetCount getCount, GetItem getItem, MapHandleToObject mapHandleToObject)
		{
			// The callbacks are not checked for null; a null one fails only when Update runs.
			this.getCount = getCount;
			this.getItem = getItem;
			this.mapHandleToObject = mapHandleToObject;
		}

		#endregion


		#region Methods

		/// <summary>
		/// Removes all managed object from the collection.
		/// </summary>
		public void Clear()
		{
			// Taking the same lock as Update stops a clear from interleaving with a refresh in
			// progress.
			lock (syncRoot)
			{
				items.Clear();
			}
		}

		/// <summary>
		/// Updates the collection. If new network objects are found they are automatically added to the collection. If network objects are removed
		/// they are also removed from the collection.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the collection has been updated, otherwise <c>false</c> if no network objects have been added or removed from the collection.
		/// </returns>
		public bool Update()
		{
			lock (syncRoot)
			{
				//  Invoke the network call. This will return the size of the collection.
				ushort count = this.getCount();

				// An empty network collection discards all held entries and reports whether any
				// were removed.
				if (count == 0)
				{
					bool removed = items.Count != 0;

					items.Clear();

					return removed;
				}

				Dictionary<uint, TFlow> newItems = new Dictionary<uint, TFlow>();

				bool itemsChanged = false;

				// Count is a ushort, so the index never exceeds 65534 and the uint keys match
				// those positions.
				for (ushort i = 0; i < count; i++)
				{
					//  Invoke the network call. This will give us back a network handle.
					IntPtr handle = this.getItem(i);

					// A zero handle leaves that index out of newItems and is always treated as a
					// change.
					if (handle.ToInt64() == 0)
					{
						// Skipping still marks a change so the old object at this index is
						// dropped.
						itemsChanged = true;

						continue;
					}

					TFlow value;

					//  Test whether this network object exists in the current collection.
					if (items.ContainsKey((uint)i))
					{
						//  Extract the object from the collection
						value = items[(uint)i];

						//  Check to see if the network object is the same (same network handle).
						if (value.GetId() == handle)
						{
							//  Update the object's properties.
							itemsChanged |= value.RefreshProperties();
						}
						else
						{
							// A new handle at the same index replaces the old object rather than
							// refreshing it.
							itemsChanged = true;

							//  The network object is different (the network handle has changed), we need to map a new network object.
							value = this.mapHandleToObject(handle);
						}
					}
					else
					{
						// An index not held before means an added object.
						itemsChanged = true;

						//  New network object, map a new object.
						value = this.mapHandleToObject(handle);
					}

					//  Add network object to new list.
					newItems.Add((uint)i, value);
				}

				//  Network objects that are no longer present also count as a change.
				if (newItems.Count != items.Count)
				{
					// Catches objects dropped from the end, e.g. three held and two returned with
					// unchanged handles.
					itemsChanged = true;
				}

				// If all the network objects found during the update are the same as previously 
				// the current collection is kept.
				if (itemsChanged == false)
				{
					// With no change the existing dictionary and its objects are kept, so
					// references already handed out stay current.
					return false;
				}
				else
				{
					// Otherwise, there have been changes and the old list is
					// discarded.
					items.Clear();

					// The whole map is swapped, so an index whose handle went to zero or
					// disappeared loses its object.
					items = newItems;

					return true;
				}
			}
		}

		#endregion

	}

}
