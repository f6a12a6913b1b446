/*
 * Keeps the registry of project items. Each item is wrapped in a BitmapContextGroupAttribute, or
 * in a ConnectionSettingsGroupAttribute when its name ends in '#', which makes it the parent of
 * indexed children such as "Test#3". Serializers, the child default scheme and callbacks can only
 * be attached after AddSelection, because those calls throw for unregistered items. Name lookups
 * ask each wrapper's ShowAssembly in list order and take the first one that answers, so the order
 * set by DisableGroup matters. Every public method touches itemList only under listLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using System.Dynamic;
using System.Diagnostics;
using PRIRORA.ProjectLib;

namespace Project
{
	// handles registration, creation and dispatching Project Item to/from memento
	// for all managed projects in a solution
	internal class SolutionGroupAttribute
	{

		readonly object listLock = new object();
		readonly static PRIRORA.Severity.SeverityTraceSource trace = 
					 new PRIRORA.Severity.SeverityTraceSource("ProjectItemManager", SourceLevels.Warning);

		///////////////////////////////////////////////////////////////////
		///
		/// Public interface
		///
		///////////////////////////////////////////////////////////////////


		// adds a new project item type with a default memento scheme
		// checks that a project item with the same name is not already registered
		// also checks that name related constraints are observed
		public void AddSelection(IProjectItem item, MementoSerializationScheme defaultScheme, bool datalessItem = false)
		{
			lock (listLock)
			{
				// Names shorter than two characters are rejected, so a bare "#" can never register
				// as an indexed parent.
				if (item.Name().Count() < 2)
				{
					throw new InvalidOperationException(item.Name() + " is invalid name for IProjectItem");
				}

				if(itemList.Exists(itemInList => itemInList.Item.Name() == item.Name()))
				{
					throw new InvalidOperationException(item.Name() +" already exists");
				}

				trace.TraceEvent(TraceEventType.Information, 0, "AddProjectItem: Added {0}", item.Name());

				// For example, "Test#" ends in '#' and gets the parent wrapper, while "Test" gets
				// the plain one.
				BitmapContextGroupAttribute found =  IsIndexedParentName(item.Name())
                                                                ? new ConnectionSettingsGroupAttribute(item) :
													 new BitmapContextGroupAttribute(item);

				found.DefaultSerializationScheme = defaultScheme;
				if (datalessItem)
				{
					found.DatalessItem = true;
				}

				itemList.Add(found);
			}
		}


		// registers the serializer for Item
		public void ShowTreeNode(IProjectItem item, IMementoSerializer serializer, bool forIndexedChildren)
		{
			lock (listLock)
			{
				BitmapContextGroupAttribute found = itemList.Find(itemInList => itemInList.Item == item);

				if (found == null)
				{
					throw new InvalidOperationException(item.Name() + ": is not registered.");
				}

				List<IMementoSerializer> serializers;
				// The child list is chosen only when the wrapper is an indexed parent and children
				// were asked for. A plain item asked for children gets its own list instead.
				if ((found) is ConnectionSettingsGroupAttribute & forIndexedChildren)
				{
					serializers = (found as ConnectionSettingsGroupAttribute).ChildSerializers;
				}
				else
				{
					serializers = found.Serializers;
				}

				// Schemes must be unique per list, but one scheme may appear in both the own list
				// and the child list of a parent.
				if (serializers.Any(s => s.Scheme == serializer.Scheme))
				{
					throw new InvalidOperationException(item.Name() + ": Attempt to add duplicate serializer.");
				}
				serializers.Add(serializer);
			}
		}

		// returns the default serializer registered for the named item
        public IMementoSerializer RemoveDrive(string itemName)
		{
			lock (listLock)
			{
				// The first wrapper in list order that answers for the name is used, even if a
				// later one would also answer.
				BitmapContextGroupAttribute found = itemList.Find(itemInList => itemInList.ShowAssembly(itemName) != null);

				if (found != null)
				{
					IMementoSerializer serializer;
					// For example, "Test#3" takes the child branch, while "Test#" itself takes the
					// parent's own serializers.
					if (found is ConnectionSettingsGroupAttribute && IsIndexedChildName(itemName))
					{
						serializer = (found as ConnectionSettingsGroupAttribute).ChildSerializers.FirstOrDefault
																	 (s => s.Scheme == (found as ConnectionSettingsGroupAttribute).ChildDefaultSerializationScheme);
					} 
					else 
					{
						serializer = found.Serializers.FirstOrDefault(s => s.Scheme == found.DefaultSerializationScheme);
					}
					if (serializer != null)
					{
						return serializer;
					}
				}

				// This is reached both when no wrapper answers for the name and when none of its
				// serializers uses the default scheme.
				throw new InvalidOperationException("There is no default serialization object registered for item '" + itemName + "'");
			}
		}

		public IEnumerable<IMementoSerializer> AllocateXmlFile(string itemName)
		{
			lock (listLock)
			{
				BitmapContextGroupAttribute item = itemList.Find(itemInList => itemInList.ShowAssembly(itemName) != null);

				if (item != null)
				{
					IEnumerable<IMementoSerializer> serializers;
					if (item is ConnectionSettingsGroupAttribute && IsIndexedChildName(itemName))
					{
						serializers = (item as ConnectionSettingsGroupAttribute).ChildSerializers;
					}
					else
					{
						serializers = item.Serializers;
					}
					if (serializers.Any())
					{
						// A new list is returned, so callers can iterate it outside the lock while
						// serializers keep being added.
						return serializers.ToList();
					}
				}

				throw new InvalidOperationException("No serializers registered for item: " + itemName);
			}
		}

		// the default serialize scheme for an item is used to define
		// which serializer will be used when an item is saved if none
		// has been specified
		public void ShowActivator(IProjectItem item, MementoSerializationScheme defaultScheme)
		{
			lock (listLock)
			{
				// Only a name ending in '#' can carry a child default scheme. Any other name
				// throws below, even if the item is registered.
				if (IsIndexedParentName(item.Name()))
				{
					ConnectionSettingsGroupAttribute found = itemList.Find(itemInList => itemInList.Item == item) as ConnectionSettingsGroupAttribute;

					if (found == null)
					{
						throw new InvalidOperationException(item.Name() + ": is not registered or is not indexed parent");
					}

					found.ChildDefaultSerializationScheme = defaultScheme;

					return;
				}

				throw new InvalidOperationException("Cannot set indexed item default serialization on non-indexing item " + item.Name());
			}
		}

		/// <summary>
		/// Routes a request for an indexed child to its parent wrapper. For "Test#3", the parent is
		/// the registered item named exactly "Test#".
		/// </summary>
		public void ResolvePartition(IProjectItem item, RequestType requestType)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "CreateIndexedProjectItemRequest: {0} => {1}", item.Name(), requestType);

			lock (listLock)
			{
				int index = 0;
				string parentName = "";
				if (!GetIndexedItemNameAndIndex(item, out parentName, out index))
				{
					throw new InvalidOperationException("Bad indexed project item name " + item.Name());
				}

				ConnectionSettingsGroupAttribute parent = itemList.OfType<ConnectionSettingsGroupAttribute>().ToList().Find(p => p.Item.Name() == parentName);

				if (parent != null)
				{
					parent.ViewPath(new StubOptionsGroupAttribute() { RequestedItem = item, ItemRequestType = requestType });
					return;
				}

				throw new InvalidOperationException("Non-existent indexed project item parent name " + parentName);
			}
		}

		/// <summary>
		/// Returns null with a null owner when no wrapper answers for the name.
		/// </summary>
		public IProjectItem ShowAssembly(string itemName, out BitmapContextGroupAttribute owner)
		{
			lock (listLock)
			{
				foreach (BitmapContextGroupAttribute found in itemList)
				{
					IProjectItem project = found.ShowAssembly(itemName);
					if (project != null)
					{
						owner = found;
						return project;
					}
				}

				owner = null;
				return null;
			}
		}
		public IProjectItem ShowAssembly(string itemName)
		{
			BitmapContextGroupAttribute owner;
			return ShowAssembly(itemName, out owner);
		}

		/// <summary>
		/// Forwards CloseFile to every indexed parent and leaves plain items untouched.
		/// </summary>
		public void OrderDialog()
		{
			lock (listLock)
			{
				itemList.OfType<ConnectionSettingsGroupAttribute>().ToList().ForEach((parent) => parent.CloseFile());
			}
		}

		/// <summary>
		/// The statuses follow itemList order, so they reflect the last DisableGroup ordering. The
		/// list is built under the lock and returned after it is released.
		/// </summary>
		public List<ItemStatusData> ViewPath()
		{
			List<ItemStatusData> statusList = new List<ItemStatusData>();

			lock (listLock)
			{
				itemList.ForEach(itemInList => statusList.AddRange(itemInList.OrderDialog()));
			}

			return statusList;
		}

		public void CloseFile(IProjectItem item, SerializationSchemeDelegate callback)
		{
			lock (listLock)
			{
				// The lookup matches the item by reference, so an equal-named but distinct
				// instance is not found. A second call replaces the earlier callback.
				BitmapContextGroupAttribute found = itemList.Find(itemInList => itemInList.Item == item);
				if (found != null)
				{
					found.SerializationSchemeCallback = callback;
					return;
				}

				throw new InvalidOperationException("Cannot find a registered project item to add serialization callback to.");
			}
		}

		public SerializationSchemeDelegate UpdateBitmap(IProjectItem item)
		{
			lock (listLock)
			{
				// This lookup goes by name through ShowAssembly, not by reference as CloseFile
				// does. It returns null when no wrapper answers or none has a callback.
				BitmapContextGroupAttribute found = itemList.Find(itemInList => itemInList.ShowAssembly(item.Name()) != null);
				if (found != null && found.SerializationSchemeCallback != null)
				{
					return found.SerializationSchemeCallback;
				}
				return null;
			}
		}

		public IEnumerable<string> DeleteMemory()
		{
			// ViewPath runs when this is called, so the names are a snapshot; only the projection
			// to names is deferred.
			return (from itemStatus in ViewPath()
					select itemStatus.ItemName);
		}

		/// <summary>
		/// Rebuilds itemList in the order of the given names. Registered items whose names are
		/// absent are dropped, and a name given twice adds its wrapper twice.
		/// </summary>
		public void DisableGroup(IEnumerable<string> itemNames)
		{
			lock (listLock)
			{
				var newItemList = new List<BitmapContextGroupAttribute>(); // the new item list...

				// first rearrange the order of items in the master list...
				foreach (var itemName in itemNames)
				{					
					// Matching is by exact registered name, so an indexed child name like "Test#3"
					// is not found here.
					var item = itemList.Find(itemInList => itemInList.Item.Name() == itemName);
					if (item != null)
					{
						newItemList.Add(item);
					}
					else
					{
						trace.TraceEvent(TraceEventType.Error, 0, "ApplyProjectItemOrderList: could not find a registered ProjectItem for name \"{0}\"", itemName);
					}
				}

				var itemOrderList = newItemList.ConvertAll(i => i.Item.Name());
				trace.TraceEvent(TraceEventType.Information, 0, "ApplyProjectItemOrderList: order list is now: [{0}]", String.Join(",", itemOrderList));

				itemList = newItemList;
			}
		}

		///////////////////////////////////////////////////////////////////
		///
		/// Private stuff
		///
		///////////////////////////////////////////////////////////////////

		const char IndexSeparator = '#';

		/// <summary>
		/// Order is significant to every first-match lookup, and the list is read and replaced only
		/// under listLock.
		/// </summary>
		List<BitmapContextGroupAttribute> itemList = new List<BitmapContextGroupAttribute>();

		bool IsIndexedParentName(string name)
		{
			// "Test#" has length 5 and its first '#' at 4, so it is a parent. In "Te#st#" the
			// first '#' is at 2, so it is not.
			return name.Any() && ((name.Count() - 1) == name.IndexOf(IndexSeparator));
		}

		bool IsIndexedChildName(string name)
		{
			// For "Test#3", the first '#' is at 4 and 4 < 5, so it is a child. For "Test#", 4 < 4
			// fails.
			return name.Any() && (name.IndexOf(IndexSeparator) < (name.Count() - 1));
		}

		bool GetIndexedItemNameAndIndex(IProjectItem item, out string parentName, out int index)
		{
			bool result = false;
			parentName = "";
			index = 0;

			int separatorPosition = item.Name().IndexOf(IndexSeparator);
			// A leading '#' fails here, since the parent part would be empty. For "#3",
			// separatorPosition is 0.
			if (separatorPosition > 0 && separatorPosition < item.Name().Count())
			{
				// The parent name keeps the '#', so "Test#3" yields "Test#", matching how parents
				// are registered. The index comes out as 3.
				parentName = item.Name().Substring(0, separatorPosition+1);
				result = int.TryParse(item.Name().Substring(separatorPosition+1), out index);

				// A failed parse also leaves index at 0, so "Test#x" and "Test#0" both land here
				// and return false.
				if (index < 1)
				{
					trace.TraceEvent(TraceEventType.Error, 0, "GetIndexedItemNameAndIndex: item name must contain a valid number string after '#' character, or resulting parsed index must be greater that zero.");
					result = false;
				}
			}

			return result;
		}
	}

}
