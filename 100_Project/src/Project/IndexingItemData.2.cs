/*
 * Keeps one parent item with a sorted list of child items, and holds create and remove requests
 * for children in a queue until ApplyRequests commits them. CreateRequest checks each request
 * against the applied children and the queue, so each child name has at most one pending request.
 * FindItem and GetItemStatus look at the parent, the applied children and the queue, so a queued
 * child can be found and reported before it is applied. ApplyRequests runs the queue in order,
 * empties it and sorts the children by name.
 */
#define TRACE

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
	internal class IndexingItemData : ItemData
	{
		/// <summary>
		/// Applied children only; lookups match by Name(), so a name acts as the key, and the list
		/// is re-sorted after every ApplyRequests.
		/// </summary>
		private List<IProjectItem> childItems;

		/// <summary>
		/// Queued requests, at most one per child name; a request of the opposite type replaces the
		/// earlier one.
		/// </summary>
		private readonly List<StubOptionsGroupAttribute> pendingRequests;

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("IndexingItemData");

		private List<IMementoSerializer> childSerializers;

		private MementoSerializationScheme childDefaultSerializationScheme;

		public List<IMementoSerializer> ChildSerializers
		{
			get
			{
				return childSerializers;
			}
			set
			{
				childSerializers = value;
			}
		}

		public MementoSerializationScheme ChildDefaultSerializationScheme
		{
			get
			{
				return childDefaultSerializationScheme;
			}
			set
			{
				childDefaultSerializationScheme = value;
			}
		}

		public IndexingItemData(IProjectItem item)
			: base(item)
		{
			childItems = new List<IProjectItem>();
			pendingRequests = new List<StubOptionsGroupAttribute>();
			ChildSerializers = new List<IMementoSerializer>();
		}

		public override IProjectItem FindItem(string name)
		{
			if (name == base.Item.Name())
			{
				return base.Item;
			}
			// Applied children are checked before queued requests, so an existing child is
			// returned even when a request with the same name is pending.
			IProjectItem projectItem = childItems.FirstOrDefault(child => child.Name() == name);
			if (projectItem != null)
			{
				return projectItem;
			}
			StubOptionsGroupAttribute stubOptionsGroupAttribute = pendingRequests.FirstOrDefault(pending => pending.RequestedItem.Name() == name);
			if (stubOptionsGroupAttribute == null)
			{
				return null;
			}
			return stubOptionsGroupAttribute.RequestedItem;
		}

		public void CreateRequest(StubOptionsGroupAttribute request)
		{
			trace.TraceEvent(TraceEventType.Information, 0, "CreateRequest called with {0}", request);
			// The version check runs before any queue change and throws, while the other
			// rejections below are only traced.
			if (request.RequestedItem.DataMajorVersion() != base.Item.DataMajorVersion())
			{
				throw new InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
			}
			StubOptionsGroupAttribute stubOptionsGroupAttribute = pendingRequests.Find(pending => pending.RequestedItem.Name() == request.RequestedItem.Name());
			IProjectItem projectItem = childItems.FirstOrDefault(child => child.Name() == request.RequestedItem.Name());
			// With nothing queued for this name, Remove is queued only if the child exists and
			// Create only if it does not; other request types queue nothing.
			if (stubOptionsGroupAttribute == null)
			{
				if (request.ItemRequestType == RequestType.Remove)
				{
					if (projectItem != null)
					{
						pendingRequests.Add(request);
					}
					else
					{
						trace.TraceEvent(TraceEventType.Error, 0, "Cannot request to remove item {0} that does not exist.", request.RequestedItem.Name());
					}
				}
				if (request.ItemRequestType == RequestType.Create)
				{
					if (projectItem == null)
					{
						pendingRequests.Add(request);
					}
					else
					{
						trace.TraceEvent(TraceEventType.Error, 0, "Cannot request to add item {0} that already exists", request.RequestedItem.Name());
					}
				}
			}
			else if (stubOptionsGroupAttribute.ItemRequestType == request.ItemRequestType)
			{
				trace.TraceEvent(TraceEventType.Error, 0, "Cannot add duplicate request {0} for {1}", request.ItemRequestType, request.RequestedItem.Name());
			}
			else
			{
				// For example, a pending Create for "B" followed by a Remove for "B" leaves only
				// the Remove in the queue.
				pendingRequests.Remove(stubOptionsGroupAttribute);
				pendingRequests.Add(request);
			}
		}

		public void ApplyRequests()
		{
			foreach (StubOptionsGroupAttribute item in pendingRequests)
			{
				if (item.ItemRequestType == RequestType.Remove)
				{
					// Remove matches the child by List.Remove equality, not by name, and clears
					// the item's unsaved flag first.
					item.RequestedItem.ClearUnsavedDataFlag();
					childItems.Remove(item.RequestedItem);
				}
				else
				{
					// Any non-Remove request replaces every child with the same name, so applying
					// a Create twice cannot duplicate a name.
					childItems.RemoveAll((IProjectItem child) => child.Name() == item.RequestedItem.Name());
					childItems.Add(item.RequestedItem);
				}
			}
			pendingRequests.Clear();
			// The queue is cleared before sorting, so each request is applied only once.
			childItems = childItems.OrderBy((IProjectItem child) => child.Name(), NaturalSortComparer.Ascending).ToList();
		}

		public override IEnumerable<ItemStatusData> GetItemStatus()
		{
			List<ItemStatusData> statuses = new List<ItemStatusData>();
			statuses.Add(base.CreateItemStatus(base.Item, ProjectItemType.Module));
			// The parent is reported as Module and each applied child as ConnectionSettings, both
			// with status taken from the unsaved-data flag.
			childItems.ToList().ForEach(child => statuses.Add(CreateItemStatus(child, ProjectItemType.ConnectionSettings)));
			foreach (StubOptionsGroupAttribute request in pendingRequests)
			{
				// A queued request overrides any entry with the same name, so a child pending
				// removal shows ToBeRemoved rather than Modified or None.
				ItemStatusData itemStatusData = statuses.Find(status => status.ItemName == request.RequestedItem.Name());
				if (itemStatusData != null)
				{
					statuses.Remove(itemStatusData);
				}
				statuses.Add(new ItemStatusData
				{
					ClientName = "",
					ItemName = request.RequestedItem.Name(),
					ItemType = ProjectItemType.ConnectionSettings,
					ModStatus = ToModificationStatus(request.ItemRequestType)
				});
			}
			return statuses;
		}

		private ModificationStatus ToModificationStatus(RequestType requestType)
		{
			if (requestType == RequestType.Create)
			{
				return ModificationStatus.Added;
			}
			// Every request type other than Create maps to ToBeRemoved.
			return ModificationStatus.ToBeRemoved;
		}
	}
}
