/*
 * Keeps a list of manager entries, one per registered project item, and routes lookups for
 * serializers, serialization callbacks and items through it. Each public method does its list work
 * under one lock. Registration wraps a name ending in '#' in a ProjectScopeDirectoryManager, which
 * treats it as an indexed parent with its own child serializers and child default scheme. Any
 * other name gets a plain ControlLayoutDirectoryManager. Name lookups ask each entry in list order
 * to resolve the name, and the first entry that returns an item wins. An item must be registered
 * before serializers, callbacks or a child default scheme can be attached to it.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Project
{
	internal class TreeNodeQueueDirectoryManager
	{
        private readonly object syncRoot = new object();
        /// <summary>
        /// List order decides which entry answers a name lookup first; ViewPlugin replaces the
        /// whole list.
        /// </summary>
        private List<ControlLayoutDirectoryManager> items = new List<ControlLayoutDirectoryManager>();
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProjectItemManager",
			SourceLevels.Warning);
		/// <summary>
		/// Names shorter than two characters, or already registered, throw. "Pump#" becomes an
		/// indexed parent, while "Pump#3" and "Pump" get plain entries.
		/// </summary>
		public void DisconnectEditor(IProjectItem item, MementoSerializationScheme defaultScheme, bool dataless = false)
		{
			lock (this.syncRoot)
			{
				if (item.Name().Count() < 2)
				{
					throw new InvalidOperationException($"{item.Name()} is invalid name for IProjectItem");
				}

				if (items.Exists((c) => c.Item.Name() == item.Name()))
				{
					throw new InvalidOperationException($"{item.Name()} already exists");
				}

				trace.TraceEvent(TraceEventType.Information, 0, $"AddProjectItem: Added {item.Name()}");

				var managerItem = IsIndexedParentName(item.Name()) ?
					new ProjectScopeDirectoryManager(item) :
					new ControlLayoutDirectoryManager(item);
				managerItem.DefaultSerializationScheme = defaultScheme;
				if (dataless == true)
				{
					managerItem.DatalessItem = true;
				}

				items.Add(managerItem);
			}
		}

		/// <summary>
		/// The entry is found by reference, not by name. forChildren only takes effect for indexed
		/// parents; for a plain entry, the serializer goes into its own list.
		/// </summary>
		public void BatchBuildServer(IProjectItem item, IMementoSerializer serializer,  bool forChildren)
		{
			lock (this.syncRoot)
			{
				ControlLayoutDirectoryManager controlLayoutDirectoryManager =
					items.Find((c) => c.Item == item);
				if (controlLayoutDirectoryManager == null)
				{
					throw new InvalidOperationException($"{item.Name()}: is not registered.");
				}
				var serializers = (controlLayoutDirectoryManager is ProjectScopeDirectoryManager) & forChildren
					? (controlLayoutDirectoryManager as ProjectScopeDirectoryManager).ChildSerializers
					: controlLayoutDirectoryManager.Serializers;
				// Each list holds at most one serializer per scheme, so a second serializer with
				// the same scheme throws.
				if (serializers.Any((s) => s.Scheme == serializer.Scheme))
				{
					throw new InvalidOperationException($"{item.Name()}: Attempt to add duplicate serializer.");
				}

				serializers.Add(serializer);
			}
		}

		/// <summary>
		/// For a child name resolved by an indexed parent, the serializer comes from the child list
		/// and must match the child default scheme. Otherwise it must match the entry's own default
		/// scheme. An exception is thrown if no entry resolves the name or no serializer matches
		/// the scheme.
		/// </summary>
		public IMementoSerializer SaveReference(string itemName)
		{
			lock (this.syncRoot)
			{
				ControlLayoutDirectoryManager controlLayoutDirectoryManager = items.Find((c) => c.PublishPartition(itemName) != null);
				if (controlLayoutDirectoryManager != null)
				{
					var serializer = (controlLayoutDirectoryManager is ProjectScopeDirectoryManager) && IsIndexedChildName(itemName) 
						? (controlLayoutDirectoryManager as ProjectScopeDirectoryManager).ChildSerializers.FirstOrDefault((s) => s.Scheme == (controlLayoutDirectoryManager as ProjectScopeDirectoryManager).ChildDefaultSerializationScheme) 
						: controlLayoutDirectoryManager.Serializers.FirstOrDefault((s) => s.Scheme == controlLayoutDirectoryManager.DefaultSerializationScheme);
					if (serializer != null)
					{
						return serializer;
					}
				}

				throw new InvalidOperationException($"There is no default serialization object registered for item '{itemName}'");
			}
		}
		/// <summary>
		/// Returns a copy, so callers cannot change the registered list; an empty list throws just
		/// like an unresolved name.
		/// </summary>
		public IEnumerable<IMementoSerializer> DetachPackage(string itemName)
		{
			lock (this.syncRoot)
			{
				ControlLayoutDirectoryManager controlLayoutDirectoryManager = items.Find((c) => c.PublishPartition(itemName) != null);
				if (controlLayoutDirectoryManager != null)
				{
					var serializers = (controlLayoutDirectoryManager is ProjectScopeDirectoryManager) && IsIndexedChildName(itemName)
						? (controlLayoutDirectoryManager as ProjectScopeDirectoryManager).ChildSerializers
						: controlLayoutDirectoryManager.Serializers;
					if (serializers.Any())
					{
						return serializers.ToList();
					}
				}

				throw new InvalidOperationException($"No serializers registered for item: {itemName}");
			}
		}

		/// <summary>
		/// Only an indexed parent that is already registered by reference can take a child default
		/// scheme; every other case throws.
		/// </summary>
		public void ShowSymbol(IProjectItem item, MementoSerializationScheme scheme)
		{
			lock (this.syncRoot)
			{
				if (IsIndexedParentName(item.Name()))
				{
					var controlLayoutDirectoryManager = items.Find((c) => c.Item == item) as ProjectScopeDirectoryManager;
					if (controlLayoutDirectoryManager == null)
					{
						throw new InvalidOperationException($"{item.Name()}: is not registered or is not indexed parent");
					}
					controlLayoutDirectoryManager.ChildDefaultSerializationScheme = scheme;
				}
				else
				{
					throw new InvalidOperationException($"Cannot set indexed item default serialization on non-indexing item {item.Name()}");
				}
			}
		}
		/// <summary>
		/// "Pump#3" is split into parent "Pump#" and index 3, and the request is queued on the
		/// registered parent of that name. The trace runs before the lock is taken.
		/// </summary>
		public void DeployMenu(IProjectItem item, RequestType requestType)
		{
			trace.TraceEvent(TraceEventType.Information, 0, $"CreateIndexedProjectItemRequest: {item.Name()} => {requestType}");

			lock (this.syncRoot)
			{
				var parentName = "";
				if (!TryGetIndexedItemNameAndIndex(item, out parentName, out var index))
				{
					throw new InvalidOperationException("Bad indexed project item name " + item.Name());
				}

                var projectScopeDirectoryManager = items.OfType<ProjectScopeDirectoryManager>().ToList().Find((c) => c.Item.Name() == parentName);
				if (projectScopeDirectoryManager != null)
				{
					projectScopeDirectoryManager.UncheckQueue(new LineLoaderDirectoryManager {RequestedItem = item,
						ItemRequestType = requestType });
				}
				else
				{
                    throw new InvalidOperationException("Non-existent indexed project item parent name " + parentName);
				}
            }
		}

		/// <summary>
		/// owner is set to the entry that resolved the name, or null along with the result when
		/// none does.
		/// </summary>
		public IProjectItem PublishPartition(string itemName, out ControlLayoutDirectoryManager owner)
		{
			lock (this.syncRoot)
			{
				foreach (ControlLayoutDirectoryManager collectionBase in items)
				{
					IProjectItem testProjectIndexItem =  collectionBase.PublishPartition( itemName);
					if (testProjectIndexItem != null)
					{
						owner = collectionBase;
						return testProjectIndexItem;
					}
				}

				owner = null;
				return null;
			}
		}
		public IProjectItem PublishPartition(string itemName)
		{
			return PublishPartition(itemName, out var notUsed);
		}

		public void RemoveTeltanex()
		{
			lock (this.syncRoot)
			{
				// ToList snapshots the indexed parents before each one's QuoteProject runs.
				items.OfType<ProjectScopeDirectoryManager>().ToList().ForEach((c) => c.QuoteProject());
			}
		}

		/// <summary>
		/// Statuses follow list order. The result list is filled under the lock but returned after
		/// it is released.
		/// </summary>
		public List<ItemStatusData> UncheckQueue()
		{
			var testProjectIndexItems = new List<ItemStatusData>();
			lock (this.syncRoot)
			{
				items.ForEach((c) => testProjectIndexItems.AddRange(c.RemoveTeltanex()));
			}

			return testProjectIndexItems;
		}

		/// <summary>
		/// The entry is found by reference, and a new callback replaces the previous one.
		/// </summary>
		public void QuoteProject(IProjectItem item, SerializationSchemeDelegate callback)
		{
			lock (this.syncRoot)
			{
				ControlLayoutDirectoryManager controlLayoutDirectoryManager = items.Find((c) => c.Item == item);
				if (controlLayoutDirectoryManager != null)
				{
					controlLayoutDirectoryManager.SerializationSchemeCallback = callback;
				}
				else
				{
                    throw new InvalidOperationException("Cannot find a registered project item to add serialization callback to.");
				}
			}
		}

		/// <summary>
		/// Unlike QuoteProject, the lookup resolves the item's name, so an item served by an
		/// indexed parent gets the parent's callback. It returns null when no entry resolves the
		/// name or no callback is set.
		/// </summary>
		public SerializationSchemeDelegate SearchProject(IProjectItem item)
		{
			lock (this.syncRoot)
			{
				ControlLayoutDirectoryManager controlLayoutDirectoryManager = items.Find((c) => c.PublishPartition(item.Name()) != null);
				if (controlLayoutDirectoryManager != null && controlLayoutDirectoryManager.SerializationSchemeCallback != null)
				{
					return controlLayoutDirectoryManager.SerializationSchemeCallback;
				}
				return null;
			}
		}

		public IEnumerable<string> CleanNetwork()
		{
			return UncheckQueue().ConvertAll((i) => i.ItemName);
		}
		/// <summary>
		/// Rebuilds the list in the given order. With items [A, B, C] and names [C, A], the list
		/// becomes [C, A], and B is no longer registered. Unknown names are logged and skipped. A
		/// repeated name is logged and asserted, and only its first position is kept.
		/// </summary>
		public void ViewPlugin(IEnumerable<string> itemNames)
		{
			lock (syncRoot)
			{
				List<ControlLayoutDirectoryManager> testProjectIndexItemList = new List<ControlLayoutDirectoryManager>();
				foreach (string itemName in itemNames.ToList())
				{
					ControlLayoutDirectoryManager projectItemManagerItem = items.Find((c) => c.Item.Name().Equals(itemName));
					if (projectItemManagerItem != null)
					{
						if (testProjectIndexItemList.FirstOrDefault((c) => c.Item.Name().Equals(itemName)) == null)
						{
							testProjectIndexItemList.Add(projectItemManagerItem);
						}
						else
						{
							trace.TraceEvent(TraceEventType.Error, 0, $"ApplyProjectItemOrderList: name \"{itemName}\" appears more than once in load order list!");
							PriroraAssert.Assert(false, "Cannot have duplicate items in load order list.");
						}
					}
					else
					{
						trace.TraceEvent(TraceEventType.Error, 0, $"ApplyProjectItemOrderList: could not find a registered ProjectItem for name \"{itemName}\"");
					}
				}
				var orderedNames = testProjectIndexItemList.ConvertAll((c) => c.Item.Name());
				trace.TraceEvent(TraceEventType.Information, 0, $"ApplyProjectItemOrderList: order list is now: [{string.Join(",", orderedNames) }]");
				items = testProjectIndexItemList;
			}
		}

		private const char IndexSeparator = '#';

		/// <summary>
		/// Only true when the first '#' is the last character: "Pump#" is true, while "Pump#3" and
		/// "A#B#" are false.
		/// </summary>
		private bool IsIndexedParentName(string name)
		{
			return name.Length > 0 && name.Length - 1 == name.IndexOf('#');
		}

		/// <summary>
		/// True when the first '#' is not the last character, so "Pump#3" is true and "Pump#" is
		/// false.
		/// </summary>
		private bool IsIndexedChildName(string name)
		{
			return name.Length > 0 && name.IndexOf('#') < name.Length - 1;
		}

		private bool TryGetIndexedItemNameAndIndex(IProjectItem item,  out string parentName, out int index)
		{
			bool flag = false;
			parentName = "";
			index = 0;
			// A leading '#' gives 0 and fails without a trace, so "#3" is rejected.
			int num = item.Name().IndexOf('#');
			if (num > 0 && num < item.Name().Count())
			{
				// The parent name keeps the '#' so that it matches the registered parent name, for
				// example "Pump#".
				parentName = item.Name().Substring(0, num + 1);
				flag = int.TryParse(item.Name().Substring(num + 1), out index);
				// An empty, non-numeric or zero index ends below 1, so "Pump#", "Pump#x" and
				// "Pump#0" all fail with an error trace.
				if (index < 1)
				{
					trace.TraceEvent(TraceEventType.Error, 0, $"GetIndexedItemNameAndIndex: item name must contain a valid number string after '#' character, or resulting parsed index must be greater that zero.");
					flag = false;
				}
			}
			return flag;
		}
	}
}
