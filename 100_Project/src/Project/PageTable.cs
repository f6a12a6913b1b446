/*
 * Holds the committed children of an indexed parent item and a queue of pending add or remove
 * requests, at most one per child name. SearchComponent checks and queues requests,
 * UncheckRegistry applies all of them at once and clears the queue, and SortPlugin and
 * UncheckAction also report children that are still pending. The class keeps no lock of its own;
 * in the shown callers its methods run under IconLayout's lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.NetworkTypes.DirectData;

namespace Project
{
	internal class PageTable : ToolbarDesigner
	{
		/// <summary>
		/// Re-sorted by name after each commit, which is why it is reassigned rather than readonly.
		/// </summary>
		private List<IProjectItem> items;
		private readonly List<ComponentList> requests;

		public PageTable(IProjectItem item)
			: base(item)
		{
			this.items = new List<IProjectItem>();

			this.requests = new List<ComponentList>();
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("IndexingItemData", true);

		public override IProjectItem SortPlugin(string name)
		{
			// Searches the parent, then committed children, then queued requests, so an item
			// queued for removal is still found.
			if (name == this.Item.Name())
			{
				return this.Item;
			}
			IProjectItem projectItem = this.items.FirstOrDefault(x => x.Name() == name);
			if (projectItem != null)
			{
				return projectItem;
			}
			ComponentList componentList = this.requests.FirstOrDefault(x => x.RequestedItem.Name() == name);
			if (componentList == null)
			{
				return null;
			}
			return componentList.RequestedItem;
		}

		public void SearchComponent(ComponentList request)
		{
			PageTable.trace.TraceEvent(TraceEventType.Information, 0, "CreateRequest called with {0}", new object[] { request });
			// A differing major version is the only case here that throws.
			if (request.RequestedItem.DataMajorVersion() != this.Item.DataMajorVersion())
			{
				throw new InvalidOperationException("Indexed child item cannot have different Major data version to parent.");
			}
			ComponentList componentList = this.requests.Find(x => x.RequestedItem.Name() == request.RequestedItem.Name());
			IProjectItem projectItem = this.items.FirstOrDefault(x => x.Name() == request.RequestedItem.Name());
			// A first request for a name is queued only if it makes sense: a remove (activeFont)
			// needs an existing child, an add needs none; otherwise it is logged and dropped.
			if (componentList == null)
			{
				if (request.ItemRequestType == SolutionScope.activeFont)
				{
					if (projectItem != null)
					{
						this.requests.Add(request);
					}
					else
					{
						PageTable.trace.TraceEvent(TraceEventType.Error, 0, "Cannot request to remove item {0} that does not exist.", new object[] { request.RequestedItem.Name() });
					}
				}
				// An activeFont request has already been handled above and does not match this
				// check.
				if (request.ItemRequestType == SolutionScope.Add)
				{
					if (projectItem == null)
					{
						this.requests.Add(request);
						return;
					}
					PageTable.trace.TraceEvent(TraceEventType.Error, 0, "Cannot request to add item {0} that already exists", new object[] { request.RequestedItem.Name() });
					return;
				}
			}
			else
			{
				// A same-type request is dropped, while an opposite one replaces it; for example a
				// queued Add followed by a remove leaves only the remove queued.
				if (componentList.ItemRequestType == request.ItemRequestType)
				{
					PageTable.trace.TraceEvent(TraceEventType.Error, 0, "Cannot add duplicate request {0} for {1}", new object[] { request.ItemRequestType, request.RequestedItem.Name() });
					return;
				}
				this.requests.Remove(componentList);
				this.requests.Add(request);
			}
		}

		public void UncheckRegistry()
		{
			// Requests are applied in queue order, with one request per child name.
			foreach (ComponentList componentList in this.requests)
			{
				if (componentList.ItemRequestType == SolutionScope.activeFont)
				{
					componentList.RequestedItem.ClearUnsavedDataFlag();
					this.items.Remove(componentList.RequestedItem);
				}
				else
				{
					// An Add that replaced a pending remove of a child replaces that child.
					this.items.RemoveAll(x => x.Name() == componentList.RequestedItem.Name());
					this.items.Add(componentList.RequestedItem);
				}
			}
			this.requests.Clear();
			// Sorting by name here makes SortPlugin and UncheckAction list children in name order
			// after each commit.
			this.items = this.items.OrderBy(x => x.Name(), Utils.EmulatorFactoryAspectToken.queryID).ToList<IProjectItem>();
		}

		public override IEnumerable<ProjectItemStatusData> UncheckAction()
		{
			List<ProjectItemStatusData> statusList = new List<ProjectItemStatusData>();
			// The parent is reported first as Folder, then each committed child as File.
			statusList.Add(this.ExitXmlFile(this.Item, ProjectItemType.Folder));
			this.items.ToList<IProjectItem>().ForEach(x => statusList.Add(this.ExitXmlFile(x, ProjectItemType.File)));
			foreach (ComponentList request in this.requests)
			{
				// A queued request replaces the committed status of the same name or adds a new
				// one; a pending remove of "Logs#2" becomes Removed, and a pending add of "Logs#5"
				// is appended as Added.
				ProjectItemStatusData projectItemStatusData = statusList.Find(x => x.ItemName == request.RequestedItem.Name());
				if (projectItemStatusData != null)
				{
					statusList.Remove(projectItemStatusData);
				}
				statusList.Add(new ProjectItemStatusData("", request.RequestedItem.Name(), ProjectItemType.File, this.GetModificationStatus(request.ItemRequestType)));
			}
			return statusList;
		}

		private ModificationStatus GetModificationStatus(SolutionScope requestType)
		{
			// Any type other than Add maps to Removed, so activeFont requests report Removed.
			if (requestType != SolutionScope.Add)
			{
				return ModificationStatus.Removed;
			}
			return ModificationStatus.Added;
		}
	}
}
