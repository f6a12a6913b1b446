using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
	/// <summary>
	/// Hold a defined opened system project item/item managers created during project open or create scenarios.
	/// </summary>
	internal class ContextContextSymbolSite
	{
		// Separator character for indexed item names.
		private const char IndexSeparator = '#';

		/// <summary>
		/// Information events such as registrations are filtered out at the Warning level unless
		/// the source is reconfigured.
		/// </summary>
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProjectItemManager", SourceLevels.Warning);
		private readonly object syncLock = new object();
		private List<ControlTypeSymbolSite> managerCollection = new List<ControlTypeSymbolSite>();

		public ContextContextSymbolSite()
		{
		}

		/// <summary>
		/// Register a project item together with its default serialization scheme.
		/// </summary>
		/// <param name="projectItem">The project item to register.</param>
		/// <param name="serializationScheme">The default serialization scheme for the project item.</param>
		/// <param name="dataless">If true, the item is registered as holding no data.</param>
		public void DisconnectBitmap(IProjectItem projectItem, MementoSerializationScheme serializationScheme, bool dataless = false)
		{
			// Every public member that reads or writes the manager list takes this lock, because
			// CleanProcess replaces the list.
			lock (syncLock)
			{
				// Item name must have at least two characters.
				if (projectItem.Name().Count() < 2)
					throw new InvalidOperationException(projectItem.Name() + " is invalid name for IProjectItem");

				// Cannot add an IProjectItem if another with the same name already exists.
				if (managerCollection.Exists(x => x.Item.Name() == projectItem.Name()))
					throw new InvalidOperationException(projectItem.Name() + " already exists");

				trace.TraceEvent(TraceEventType.Information, 0, "AddProjectItem: Added {0}", projectItem.Name());

				// Names ending in the separator, such as "Test#", get an indexing manager that can
				// hold indexed children and their serializers; any other name gets a plain
				// manager.
				ControlTypeSymbolSite context = IsIndexingItemName(projectItem.Name()) ? new DirectoryQueueSymbolSite(projectItem) : new ControlTypeSymbolSite(projectItem);
				context.DefaultSerializationScheme = serializationScheme;
				
				if (dataless)
				{
					context.DatalessItem = true;
				}
				
				managerCollection.Add(context);
			}
		}

		/// <summary>
		/// Allow adding additional non-default serializers for a specific project item.
		/// This method allows clients to add serializers both pre- and post-load for an IProjectItem.
		/// </summary>
		/// <param name="projectItem">The IProjectItem to which the serializer applies.</param>
		/// <param name="serializer">The serializer to add.</param>
		/// <param name="forIndexedChildren">if true, add to child valid serializers for indexing item.</param>
		public void DisposeFunction(IProjectItem projectItem, IMementoSerializer serializer, bool forIndexedChildren)
		{
			lock (syncLock)
			{
				ControlTypeSymbolSite context = managerCollection.Find(x => x.Item == projectItem);
				if (context == null)
					throw new InvalidOperationException(projectItem.Name() + ": is not registered.");

				List<IMementoSerializer> serializers;
				// The child list is chosen only when the flag is set and the item is an indexing
				// item; otherwise the flag is ignored and the item's own list is used.
				if (context is DirectoryQueueSymbolSite && forIndexedChildren)
					serializers = (context as DirectoryQueueSymbolSite).ChildSerializers;
				else
					serializers = context.Serializers;

				// Serializers are unique per scheme in each list, so a parent and its children may
				// each hold one serializer for the same scheme.
				if (serializers.Any(ser => ser.Scheme == serializer.Scheme))
					throw new InvalidOperationException(projectItem.Name() + ": Attempt to add duplicate serializer.");

				serializers.Add(serializer);
			}
		}

		/// <summary>
		/// Return the assigned default serializer for some registered project item.
		/// Client calls this method to get the project default serializer.
		/// </summary>
		/// <param name="itemName">Name of the registered project item.</param>
		/// <returns>The default serializer.</returns>
		public IMementoSerializer ConnectNode(string itemName)
		{
			lock (syncLock)
			{
				// The first manager whose item answers to the name wins, so an indexed child such
				// as "Test#3" resolves through its indexing parent's manager, not a registration
				// of its own.
				ControlTypeSymbolSite manager = managerCollection.Find(x => x.ConnectPane(itemName) != null);
				if (manager != null)
				{
					IMementoSerializer serializer;
					// A child name takes the parent's child default scheme, while the parent's own
					// name ends in the separator and takes its own default scheme.
					if (manager is DirectoryQueueSymbolSite && IsIndexedChildName(itemName))
						serializer = (manager as DirectoryQueueSymbolSite).ChildSerializers.FirstOrDefault(x => x.Scheme == (manager as DirectoryQueueSymbolSite).ChildDefaultSerializationScheme);
					else
						serializer = manager.Serializers.FirstOrDefault(x => x.Scheme == manager.DefaultSerializationScheme);

					// A registered item with no serializer matching its default scheme falls
					// through to the same exception as an unknown name.
					if (serializer != null)
						return serializer;
				}

				throw new InvalidOperationException("There is no default serialization object registered for item '" + itemName + "'");
			}
		}

		/// <summary>
		/// Return the registered serializers for some registered project item.
		/// Client is responsible for validating correct data returned for their IProjectItem type.
		/// </summary>
		/// <param name="itemName">Name of the project item to query serializers for.</param>
		/// <returns>The registered serializers.</returns>
		public IEnumerable<IMementoSerializer> ChangeCommand(string itemName)
		{
			lock (syncLock)
			{
				ControlTypeSymbolSite manager = managerCollection.Find(x => x.ConnectPane(itemName) != null);

				if (manager != null)
				{
					IEnumerable<IMementoSerializer> serializers;
					if (manager is DirectoryQueueSymbolSite && IsIndexedChildName(itemName))
						serializers = (manager as DirectoryQueueSymbolSite).ChildSerializers;
					else
						serializers = manager.Serializers;

					// An empty list is treated the same as no registration, so callers never
					// receive an empty sequence.
					if (serializers.Any())
						return serializers.ToList();
				}

				throw new InvalidOperationException("No serializers registered for item: " + itemName);
			}
		}

		/// <summary>
		/// Allow client to set an indexing item's default indexed-child serialization scheme.
		/// </summary>
		/// <param name="projectItem">The indexing project item.</param>
		/// <param name="scheme">The default serialization scheme for its indexed children.</param>
		public void UncheckAssembly(IProjectItem projectItem, MementoSerializationScheme scheme)
		{
			lock (syncLock)
			{
				if (!IsIndexingItemName(projectItem.Name()))
					throw new InvalidOperationException("Cannot set indexed item default serialization on non-indexing item " + projectItem.Name());

				DirectoryQueueSymbolSite manager = managerCollection.Find(x => x.Item == projectItem) as DirectoryQueueSymbolSite;
				if (manager == null)
					throw new InvalidOperationException(projectItem.Name() + ": is not registered or is not indexed parent");

				manager.ChildDefaultSerializationScheme = scheme;
			}
		}

		/// <summary>
		/// Create and add a indexed child item request to appropriate indexing item.
		/// </summary>
		/// <param name="projectItem">Project item requesting operation.</param>
		/// <param name="requestType">Requested operation.</param>
		public void IncreaseSolution(IProjectItem projectItem, RequestType requestType)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "CreateIndexedProjectItemRequest: {0} => {1}", projectItem.Name(), requestType.ToString());

			lock (syncLock)
			{
				string parentName = "";
				int index = 0;
				if (!GetIndexedItemNameAndIndex(projectItem, out parentName, out index))
					throw new InvalidOperationException("Bad indexed project item name " + projectItem.Name());

				// The parent name keeps its trailing separator ("Test#3" gives "Test#"), so it
				// matches the registered indexing item's name exactly.
				DirectoryQueueSymbolSite manager = managerCollection.OfType<DirectoryQueueSymbolSite>().ToList().Find(x => x.Item.Name() == parentName);
				if (manager != null)
					manager.ReduceAction(new CommandTypeSymbolSite { RequestedItem = projectItem, ItemRequestType = requestType });
				else
					throw new InvalidOperationException("Non-existent indexed project item parent name " + parentName);
			}
		}

		/// <summary>
		/// Find the named project item if it exists in the project system.
		/// </summary>
		/// <param name="itemName">The name of the project item to find.</param>
		/// <param name="manager">If found, the manager for the item that was found.</param>
		/// <returns>If found, the built-in IProjectItem implementation for the item found, else null.</returns>
		public IProjectItem ConnectPane(string itemName, out ControlTypeSymbolSite manager)
		{
			lock (syncLock)
			{
				foreach (ControlTypeSymbolSite context in managerCollection)
				{
					IProjectItem item = context.ConnectPane(itemName);
					if (item != null)
					{
						manager = context;
						return item;
					}
				}

				manager = null;
				return null;
			}
		}

		/// <summary>
		/// Overload for callers that do not need the manager.
		/// </summary>
		/// <param name="itemName"></param>
		/// <returns></returns>
		public IProjectItem ConnectPane(string itemName)
		{
			ControlTypeSymbolSite manager;
			return ConnectPane(itemName, out manager);
		}

		/// <summary>
		/// Clear out indexing item data -- called prior to discarding project data or before new project is loaded.
		/// </summary>
		public void ProcessDrive()
		{
			lock (syncLock)
			{
				managerCollection.OfType<DirectoryQueueSymbolSite>().ToList().ForEach(item => item.UnregisterXmlFile());
			}
		}

		/// <summary>
		/// Return the status data of all registered project items.
		/// </summary>
		/// <returns></returns>
		public List<ItemStatusData> ReduceAction()
		{
			// Status is gathered under the lock, but the returned list is a new list, so callers
			// may use it after the lock is released.
			List<ItemStatusData> statusList = new List<ItemStatusData>();

			lock (syncLock)
			{
				managerCollection.ForEach(manager => statusList.AddRange(manager.ProcessDrive()));
			}

			return statusList;
		}

		/// <summary>
		/// Called to set the serialization callback for this instance.
		/// </summary>
		/// <param name="projectItem"></param>
		/// <param name="callback"></param>
		public void UnregisterXmlFile(IProjectItem projectItem, SerializationSchemeDelegate callback)
		{
			lock (syncLock)
			{
				ControlTypeSymbolSite context = managerCollection.Find(item => item.Item == projectItem);
				if (context != null)
				{
					context.SerializationSchemeCallback = callback;
				}
				else
				{
					throw new InvalidOperationException("Cannot find a registered project item to add serialization callback to.");
				}
			}
		}

		/// <summary>
		/// Get the item's serialization scheme callback.
		/// </summary>
		/// <param name="projectItem">The project item whose serialization callback we are querying.</param>
		/// <returns>The item's serialization callback, or null if not found or is not set.</returns>
		public SerializationSchemeDelegate IncreaseDeployment(IProjectItem projectItem)
		{
			lock (syncLock)
			{
				ControlTypeSymbolSite context = managerCollection.Find(item => item.ConnectPane(projectItem.Name()) != null);
				if (context != null && context.SerializationSchemeCallback != null)
					return context.SerializationSchemeCallback;

				return null;
			}
		}

		/// <summary>
		/// Return load order of items in the Project System.
		/// </summary>
		/// <returns></returns>
		public IEnumerable<string> RegisterAssistant()
		{
			// Load order is the order of the manager list, as reported by the status data.
			return ReduceAction().ConvertAll(data => data.ItemName);
		}

		/// <summary>
		/// Apply Load order list.
		/// </summary>
		/// <param name="itemNames"></param>
		public void CleanProcess(IEnumerable<string> itemNames)
		{
			lock (syncLock)
			{
				List<ControlTypeSymbolSite> orderedManagers = new List<ControlTypeSymbolSite>();

				foreach (string s in itemNames.ToList())
				{
					// Names are compared with ordinal, case-sensitive equality.
					ControlTypeSymbolSite manager = managerCollection.Find(item => item.Item.Name().Equals(s));
					if (manager != null)
					{
						if (orderedManagers.FirstOrDefault(item => item.Item.Name().Equals(s)) != null)
						{
							trace.TraceEvent(TraceEventType.Error, 0, "ApplyProjectItemOrderList: name \"{0}\" appears more than once in load order list!", s);
							PriroraAssert.Assert(false, "Cannot have duplicate items in load order list.");
						}
						else
						{
							orderedManagers.Add(manager);
						}
					}
					else
					{
						trace.TraceEvent(TraceEventType.Error, 0, "ApplyProjectItemOrderList: could not find a registered ProjectItem for name \"{0}\"", s);
					}
				}

				// Log and set project item order list.
				var orderNames = orderedManagers.ConvertAll(item => item.Item.Name());
				trace.TraceEvent(TraceEventType.Information, 0, "ApplyProjectItemOrderList: order list is now: [{0}]", string.Join(",", orderNames));

				// Replacing the list drops every registered manager whose name is absent from the
				// order list, and also drops each repeat of a duplicate name; the first position
				// of a name is kept.
				managerCollection = orderedManagers;
			}
		}

		private bool IsIndexingItemName(string name)
		{
			// True only when the first separator is the last character, e.g. "Test#" but not
			// "Test#3" or "Te#st#".
			return name.Length > 0 && name.Length - 1 == name.IndexOf(IndexSeparator);
		}

		private bool IsIndexedChildName(string name)
		{
			// True when a separator exists and is not last, e.g. "Test#3"; IndexOf returns -1 with
			// no separator, which also passes, so "Test" counts as a child name here.
			return name.Length > 0 && name.IndexOf(IndexSeparator) < name.Length - 1;
		}

		private bool GetIndexedItemNameAndIndex(IProjectItem projectItem, out string parentName, out int index)
		{
			bool result = false;
			parentName = "";
			index = 0;

			int separator = projectItem.Name().IndexOf(IndexSeparator);
			// The upper bound always holds; a trailing separator yields an empty suffix that fails
			// to parse, and a leading separator (index 0) is rejected.
			if (separator > 0 && separator < projectItem.Name().Count())
			{
				parentName = projectItem.Name().Substring(0, separator + 1);
				// "Test#3" gives parent "Test#" and index 3; "Test#0", "Test#-2" or "Test#x" leave
				// index below 1 and fail.
				result = int.TryParse(projectItem.Name().Substring(separator + 1), out index);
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
