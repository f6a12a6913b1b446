using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
	/// <summary>
	/// Maintains the flat list of IProjectItems, and associated IMementoSerializers.  The ProjectManager calls this class to load and save
	/// IProjectItems to ProjectMemento objects in the ProjectData.
	/// </summary>
	class ProjectItemManager
	{
		static readonly SeverityTraceSource	trace					= new SeverityTraceSource("ProjectItemManager", SourceLevels.Warning);

		/// <summary>
		/// '#' char ends an indexed name base, so this is the last allowable char for indexed base names.
		/// </summary>
		const char							indexChar							= (char)35;
			
		readonly object						syncLock						= new object();
		List<BookmarkQueueOutlineAttribute>				items					= new List<BookmarkQueueOutlineAttribute>();


		/// <summary>
		/// Registers a project item.  Item names ending with '#' are registered as indexed parents.
		/// </summary>
		/// <param name="item">The project item to add.  Must not be null.</param>
		/// <param name="serializationScheme">Specifies the default serialization scheme for the item.</param>
		/// <param name="datalessItem">true if the item carries no data.</param>	
		public void AddProjectItem(IProjectItem item, MementoSerializationScheme serializationScheme, bool datalessItem = false)
		{
			lock (syncLock)
			{
				// 26 March 2010 - handle item names shorter than 2 characters.
				if (item.Name().Count() < 2)
				{
					throw new InvalidOperationException(item.Name() + " is invalid name for IProjectItem");
				}

				// check it's not already there
				if (items.Exists((o) => o.Item.Name() == item.Name()))
				{
					throw new InvalidOperationException(item.Name() + " already exists");
				}

				trace.TraceEvent(TraceEventType.Information, 0, "AddProjectItem: Added {0}", item.Name());
				// Names ending in a single trailing '#' become indexed parents that can hold
				// per-index children, and all other names become plain entries. The choice is made
				// once, here.
				BookmarkQueueOutlineAttribute entry = IsIndexedParentName(item.Name()) ? new VectorDictionaryOutlineAttribute(item) : new BookmarkQueueOutlineAttribute(item);
				entry.DefaultSerializationScheme = serializationScheme;
				if (datalessItem)
                {
					entry.DatalessItem = true;
                }
				items.Add(entry);
			}
		}

		/// <summary>
		/// Registration that the specified MementoSerializer object will be available for the indicated ProjectItem.
		/// Will throw if the ProjectItem is not registered, or already has a serializer for the same scheme attached.  Used by ProjectManager.
		/// </summary>
		/// <param name="item">The project item to attach the serialization scheme to.</param>
		/// <param name="serializer">The serializer.  The method currently defines which serializers are available to each item.</param>
		/// <param name="forIndexedChildren">true to attach the serializer to the children of an indexed parent item.</param>
		public void RegisterSerializer(IProjectItem item, IMementoSerializer serializer, bool forIndexedChildren)
		{
			lock (syncLock)
			{
				// find this project item
				BookmarkQueueOutlineAttribute entry = items.Find((o) => o.Item == item);
				if (entry == null)
				{
					throw new InvalidOperationException(item.Name() + ": is not registered.");
				}

				List<IMementoSerializer> serializers;
				// forIndexedChildren is honoured only for indexed parents. On a plain entry the
				// serializer goes to the entry's own list.
				if (entry is VectorDictionaryOutlineAttribute && forIndexedChildren)
				{
					serializers = (entry as VectorDictionaryOutlineAttribute).ChildSerializers;
				}
				else
				{
					serializers = entry.Serializers;
				}
				// Each list holds at most one serializer per scheme. A second serializer with the
				// same scheme throws and is never added.
				if (serializers.Any((o) => o.Scheme == serializer.Scheme))
				{
					throw new InvalidOperationException(item.Name() + ": Attempt to add duplicate serializer.");
				}
				serializers.Add(serializer);
			}		
		}

		/// <summary>
		/// Returns the default serialization scheme for the indicated ProjectItem.
		/// </summary>
		/// <param name="itemName">The name of the item.</param>
		/// <returns>The default serialization object for the indicated item.</returns>
		public IMementoSerializer GetDefaultSerializer(string itemName)
		{
			lock (syncLock)
			{
				// The first entry whose DetachDirectory returns non-null owns the name. A child
				// name such as "Test#3" can therefore resolve to its parent's entry.
				var entry = items.Find((o) => o.DetachDirectory(itemName) != null);
				if (entry != null)
				{
					IMementoSerializer serializer;
					// indexed name?
					if (entry is VectorDictionaryOutlineAttribute && IsIndexedChildName(itemName))
					{
						serializer = (entry as VectorDictionaryOutlineAttribute).ChildSerializers.FirstOrDefault((o) => o.Scheme == (entry as VectorDictionaryOutlineAttribute).ChildDefaultSerializationScheme);
					}
					else
					{
						serializer = entry.Serializers.FirstOrDefault((o) => o.Scheme == entry.DefaultSerializationScheme);
					}
					// A matching entry with no serializer for its default scheme falls through to
					// the same exception as an unknown name.
					if (serializer != null)
					{
						return serializer;
					}
				}
			}
			throw new InvalidOperationException("There is no default serialization object registered for item '" + itemName + "'");
		}

		/// <summary>
		/// Returns the serialization schemes registered with the specified item.
		/// </summary>
		/// <param name="itemName">The project item whose serialization schemes to return.</param>
		/// <returns>The indicated item's serialization schemes.</returns>
		public IEnumerable<IMementoSerializer> GetSerializers(string itemName)
		{
			lock (syncLock)
			{
				var entry = items.Find((o) => o.DetachDirectory(itemName) != null);
				if (entry != null)
				{
					IEnumerable<IMementoSerializer> serializers;
					// The parent-versus-child choice follows the same rule as
					// GetDefaultSerializer.
					if (entry is VectorDictionaryOutlineAttribute && IsIndexedChildName(itemName))
					{
						serializers = (entry as VectorDictionaryOutlineAttribute).ChildSerializers;
					}
					else
					{
						serializers = entry.Serializers;
					}

					// An empty serializer list is reported as an error rather than returned.
					if (serializers.Any())
					{
						return serializers.ToList();
					}
				}
			}
			throw new InvalidOperationException("No serializers registered for item: " + itemName);
		}		
	
		/// <summary>
		/// Sets the default serialization scheme for the children of the indicated indexed parent item.
		/// </summary>
		/// <remarks>
		/// <para>
		/// An exception is thrown if the indicated ProjectItem is not a registered indexed parent.
		/// </para>
		/// <para>
		/// Indexed parent names end with a '#' char, and the children's names append the index value to the
		/// parent name. For example: "PositionData#4".
		/// </para>
		/// </remarks>
		/// <param name="item">The indexed parent item for which the default serialization scheme is to be set.</param>
		/// <param name="scheme">The serialization scheme to use for the item's children.</param>
		public void SetIndexedItemDefaultSerializationScheme(IProjectItem item, MementoSerializationScheme scheme)
		{
			lock (syncLock)
			{
				// indexed parent?
				if (IsIndexedParentName(item.Name()))
				{
					// The entry is matched by reference and must also be the indexed parent type.
					// Otherwise this throws even when the name ends in '#'.
					if ((items.Find((o) => o.Item == item) as VectorDictionaryOutlineAttribute) is VectorDictionaryOutlineAttribute entry)
					{
						entry.ChildDefaultSerializationScheme = scheme;
					}
					else
					{
						throw new InvalidOperationException(item.Name() + ": is not registered or is not indexed parent");
					}
				}
				else
				{
					throw new InvalidOperationException("Cannot set indexed item default serialization on non-indexing item " + item.Name());
				}
			}
		}
		
		/// <summary>
		/// Passes a request for the indicated indexed item to its registered indexed parent.
		/// </summary>
		/// <remarks>
		/// Item names that contain index values are simple strings that contain a '#' char at the end of the
		/// parent name. For example: "PositionData#4".
		/// </remarks>
		/// <param name="item">The indexed item the request is for.</param>
		/// <param name="requestType">The type of the request.</param>
		public void CreateIndexedProjectItemRequest(IProjectItem item, RequestType requestType)
		{
			// Logged before taking the lock, so the trace appears even if the name is later
			// rejected.
			trace.TraceEvent(TraceEventType.Information, 0, "CreateIndexedProjectItemRequest: {0} => {1}", item.Name(), requestType);
			lock (syncLock)
			{
				string parentName = "";
				int index = 0;
				// "PositionData#4" gives parent "PositionData#" (the '#' is kept) and index 4. The
				// parent name must match a registered indexed parent exactly.
				if (!GetIndexedItemNameAndIndex(item, out parentName, out index))
				{
					throw new InvalidOperationException("Bad indexed project item name " + item.Name());
				}

				var parent = items.OfType<VectorDictionaryOutlineAttribute>().ToList().Find((o) => o.Item.Name() == parentName);
				if (parent != null)
				{
					parent.CloseAssistant(new CommandTreeOutlineAttribute
					{
						RequestedItem = item,
						ItemRequestType = requestType
					});
				}
				else
				{
					throw new InvalidOperationException("Non-existent indexed project item parent name " + parentName);
				}				
			}
		}

		/// <summary>
		/// Returns the item with the indicated name.
		/// </summary>
		/// <param name="itemName">Item name.</param>
		/// <param name="entry">The registered entry that holds the item, or null.</param>
		/// <returns>null if the item is not found, the item otherwise.</returns>
		public IProjectItem GetProjectItem(string itemName, out BookmarkQueueOutlineAttribute entry)
		{
			lock (syncLock)
			{
				foreach (var candidate in items)
				{
					var item = candidate.DetachDirectory(itemName);
					if (item != null)
					{
						entry = candidate;
						return item;
					}
				}
			}

			entry = null;
			return null;
		}

		/// <summary>
		/// Returns the item with the indicated name.
		/// </summary>
		/// <param name="itemName">Item name.</param>
		/// <returns>null if the item is not found, the item otherwise.</returns>
		public IProjectItem GetProjectItem(string itemName)
		{
			// The discard drops the entry and keeps only the item.
			return GetProjectItem(itemName, out _);
		}

		/// <summary>
		/// Updates every registered indexed parent entry.
		/// </summary>
		public void UpdateIndexedParents()
		{
			lock (syncLock)
			{
				items.OfType<VectorDictionaryOutlineAttribute>().ToList().ForEach((o) => o.ReduceOptions());
			}
		}

		/// <summary>
		/// Returns a list of <see cref="ItemStatusData"/>
		/// </summary>
		/// <returns>a list of <see cref="ItemStatusData"/></returns>
		public List<ItemStatusData> GetItemStatusData()
		{
			var statusList = new List<ItemStatusData>();
			lock (syncLock)
			{
				// The status list is built under the lock and returned as a new list. Callers can
				// use it after the lock is released.
				items.ForEach((o) => statusList.AddRange(o.SaveAssembly()));
			}
			return statusList;
		}

		/// <summary>
		/// Sets the serialization scheme callback for a registered item.  If an app sets a custom
		/// serialization for an item, then they must also ensure that if the application reads old data, that it knows
		/// how these custom items were serialized.  This may require tracking the serialization of each file in the ProjectData.Properties
		/// collection.
		/// </summary>
		/// <remarks>
		/// An exception is thrown if the item is not registered.
		/// </remarks>
		/// <param name="item">The item for which to set the callback</param>
		/// <param name="callback">The callback to set or null to clear the callback.</param>
		public void SetSerializationSchemeCallback(IProjectItem item, SerializationSchemeDelegate callback)
		{
			lock (syncLock)
			{
				var entry = items.Find((o) => o.Item == item);
				if (entry != null)
				{
					entry.SerializationSchemeCallback = callback;
				}
				else
				{
					throw new InvalidOperationException("Cannot find a registered project item to add serialization callback to.");
				}
			}
		}

		/// <summary>
		/// Returns the existing serialization callback for the specified item.
		/// </summary>
		/// <param name="item">The item whose callback to return</param>
		/// <returns>The callback, or null if there is none.</returns>
		public SerializationSchemeDelegate GetSerializationSchemeCallback(IProjectItem item)
		{
			lock (syncLock)
			{
				// The entry is found by name, unlike SetSerializationSchemeCallback, which matches
				// by reference.
				var entry = items.Find((o) => o.DetachDirectory(item.Name()) != null);
				return entry?.SerializationSchemeCallback;
			}
		}

		/// <summary>
		/// Returns the list of registered item names.
		/// </summary>
		public IEnumerable<string> GetItemNames()
		{
			// The order follows the registry order, which ApplyProjectItemOrderList may have
			// changed.
			return GetItemStatusData().ConvertAll((o) => o.ItemName);
		}

		/// <summary>
		/// Explicitly sets the registered item names.  Can be used to set the load order.
		/// </summary>
		/// <param name="names">A sequence of names of registered items.  The names must identify registered items, and there is no default.</param>
		public void ApplyProjectItemOrderList(IEnumerable<string> names)
		{
			lock (syncLock)
			{
				// The registry is rebuilt only from the given names. Registered items whose names
				// are left out are dropped, and an empty sequence empties the registry.
				var desktopList = new List<BookmarkQueueOutlineAttribute>();
				foreach (var name in names.ToList())
				{
					// Matching is by exact, case-sensitive name. Unknown names are logged and
					// skipped rather than thrown.
					var entry = items.Find((o) => o.Item.Name().Equals(name));
					if (entry != null)
					{
						if (desktopList.FirstOrDefault((o) => o.Item.Name().Equals(name)) == null)
						{
							desktopList.Add(entry);
						}
						else
						{
							trace.TraceEvent(TraceEventType.Error, 0, "ApplyProjectItemOrderList: name \"{0}\" appears more than once in load order list!", name);
							// A duplicate name is asserted and then skipped, so only its first
							// position counts.
							PriroraAssert.Assert(false, "Cannot have duplicate items in load order list.");
						}
					}
					else
					{
						trace.TraceEvent(TraceEventType.Error, 0, "ApplyProjectItemOrderList: could not find a registered ProjectItem for name \"{0}\"", name);
					}
				}

				var list = desktopList.ConvertAll((o) => o.Item.Name());
				trace.TraceEvent(TraceEventType.Information, 0, "ApplyProjectItemOrderList: order list is now: [{0}]", string.Join(",", list));

				// The old list is replaced whole, so readers under the lock never see it half
				// reordered.
				items = desktopList;
			}
		}


		bool IsIndexedParentName(string name)
		{
			// IndexOf finds the first '#'. "Test#" is a parent, while "A#B#" is not, because its
			// first '#' is not the last character.
			return name.Any() && name.Length - 1 == name.IndexOf(indexChar);
		}

		bool IsIndexedChildName(string name)
		{
			// The '#' must come before the last character, so the parent name "Test#" itself is
			// excluded.
			return name.Any() && name.IndexOf(indexChar) < name.Length - 1;
		}

		bool GetIndexedItemNameAndIndex(IProjectItem item, out string parentName, out int index)
		{
			bool ret = false;
			parentName = "";
			index = 0;
			int indx = item.Name().IndexOf(indexChar);
			// A '#' in first position is rejected, so the parent part always has at least one
			// character before the '#'.
			if (indx > 0 && indx < item.Name().Count())
            {
				parentName = item.Name().Substring(0, indx + 1);
				// On a failed parse, TryParse leaves index at 0, so the check below also catches
				// non-numeric suffixes.
				ret = int.TryParse(item.Name().Substring(indx + 1), out index);
				// Indices start at 1. Zero and negative values are refused even when they parse.
				if (index < 1)
                {
					trace.TraceEvent(TraceEventType.Error, 0, "GetIndexedItemNameAndIndex: item name must contain a valid number string after '#' character, or resulting parsed index must be greater that zero.");
					ret = false;
				}
            }
			return ret;
		}
	}
}
