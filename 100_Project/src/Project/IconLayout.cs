/*
 * Keeps an ordered list of ToolbarDesigner entries, one per registered IProjectItem, and routes
 * lookups, changes and status queries through it under one lock. An item whose name ends in its
 * first '#' becomes a PageTable. A child name such as "Logs#3" is not registered here;
 * SearchComponent parses it and queues an add or remove request on the "Logs#" parent, and
 * ShowDevice later commits the queued requests of every parent. Lookups, status snapshots and
 * reordering all walk the same list, so its order is the order results come back in.
 */
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.DirectData;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Diagnostics;

namespace Project
{
	internal class IconLayout
	{
		private const char IndexSeparator = '#';
		/// <summary>
		/// Guards itemDataList; every public method takes it, and ReplaceToolbar takes it through
		/// SaveStub.
		/// </summary>
		private readonly object syncRoot = new object();
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProjectItemManager", true);
		/// <summary>
		/// Lookup order and status order follow this list; SortVector swaps in a whole new list.
		/// </summary>
		private List<ToolbarDesigner> itemDataList = new List<ToolbarDesigner>();

		public void ExitXmlFile(IProjectItem item)
		{
			lock (this.syncRoot)
			{
				// Names shorter than two characters are rejected, so a name like "#" can never
				// become a parent.
				if (item.Name().Count<char>() < 2)
				{
					throw new InvalidOperationException(item.Name() + " is invalid name for IProjectItem");
				}
				// Only registered entries are checked, not children held or queued inside a
				// PageTable.
				if (this.itemDataList.Exists(x => x.Item.Name() == item.Name()))
				{
					throw new InvalidOperationException(item.Name() + " already exists");
				}
				IconLayout.trace.TraceEvent(TraceEventType.Information, 0, "AddProjectItem: Added {0}", new object[] { item.Name() });
				// For example "Logs#" becomes a PageTable, while "Logs" and "Logs#2" both become
				// plain ToolbarDesigner entries.
				this.itemDataList.Add(this.IsIndexedParentName(item) ? new PageTable(item) : new ToolbarDesigner(item));
			}
		}

		public void SearchComponent(IProjectItem item, SolutionScope requestType)
		{
			int index;
			lock (this.syncRoot)
			{
				index = 0;
				string parentName = "";
				// For "Logs#3" this yields parent "Logs#" and index 3; "Logs#0", "Logs#x" and "#3"
				// all fail and throw.
				if (!this.TryGetIndexedItemNameAndIndex(item, out parentName, out index))
				{
					throw new InvalidOperationException("Bad indexed project item name " + item.Name());
				}
				// The parent is matched by its full name including the trailing '#', and only
				// PageTable entries are searched.
				PageTable pageTable = this.itemDataList.OfType<PageTable>().ToList<PageTable>().Find(x => x.Item.Name() == parentName);
				if (pageTable != null)
				{
					IconLayout.trace.TraceEvent(TraceEventType.Information, 0, "CreateIndexedProjectItemRequest: {0} => {1}", new object[]
					{
						item.Name(),
						requestType
					});
					// The parent throws only on a major data version mismatch; other rejected
					// requests are logged and dropped without an exception.
					pageTable.SearchComponent(new ComponentList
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

		public IProjectItem UncheckRegistry(string name)
		{
			lock (this.syncRoot)
			{
				// The first entry in list order that answers wins; a PageTable also answers for
				// its queued child items.
				foreach (ToolbarDesigner current in this.itemDataList)
				{
					IProjectItem projectItem = current.SortPlugin(name);
					if (projectItem != null)
					{
						return projectItem;
					}
				}
				return null;
			}
		}

		public void ShowDevice()
		{
			lock (this.syncRoot)
			{
				// Commits the queued requests of every PageTable, which empties their queues.
				this.itemDataList.OfType<PageTable>().ToList<PageTable>().ForEach(x => x.UncheckRegistry());
			}
		}

		public List<ProjectItemStatusData> SaveStub()
		{
			List<ProjectItemStatusData> statusList = new List<ProjectItemStatusData>();
			lock (this.syncRoot)
			{
				// Each entry adds its own statuses in list order, so a PageTable's parent and
				// children stay grouped.
				this.itemDataList.ForEach(x => statusList.AddRange(x.UncheckAction()));
			}
			return statusList;
		}

		public IEnumerable<string> ReplaceToolbar()
		{
			List<ProjectItemStatusData> list = this.SaveStub();
			return list.ConvertAll(x => x.ItemName);
		}

		public void SortVector(IEnumerable<string> order)
		{
			lock (this.syncRoot)
			{
				List<ToolbarDesigner> list = new List<ToolbarDesigner>();
				foreach (string name in order)
				{
					ToolbarDesigner toolbarDesigner = this.itemDataList.Find(x => x.Item.Name() == name);
					if (toolbarDesigner != null)
					{
						// A name repeated in the order keeps only its first position.
						if (!list.Contains(toolbarDesigner))
							list.Add(toolbarDesigner);
					}
					else
					{
						IconLayout.trace.TraceEvent(TraceEventType.Warning, 0, "ReOrderProjectItemList: could not find ProjectItem {0}", new object[] { name });
					}
				}
				// Entries the order did not name are appended in their current relative order.
				IEnumerable<ToolbarDesigner> enumerable = this.itemDataList.Except(list);
				if (enumerable.Any<ToolbarDesigner>())
				{
					IconLayout.trace.TraceEvent(TraceEventType.Warning, 0, "ReOrderProjectItemList: Adding following project items to end of list as supplied order did not include them: ");
					foreach (ToolbarDesigner current in enumerable)
					{
						IconLayout.trace.TraceEvent(TraceEventType.Warning, 0, "ReOrderProjectItemList: item: {0}", new object[] { current.Item.Name() });
						list.Add(current);
					}
				}
				List<string> list2 = list.ConvertAll(x => x.Item.Name());
				IconLayout.trace.TraceEvent(TraceEventType.Information, 0, "ReOrderProjectItemList: order list is now: {0}", new object[]
				{
					string.Join(",", list2)
				});
				// The list is replaced only once the new order is complete.
				this.itemDataList = list;
			}
		}

		private bool IsIndexedParentName(IProjectItem item)
		{
			// True only when the first '#' is the last character: "Logs#" is a parent, "Logs#2"
			// and "Lo#gs#" are not.
			return item.Name().Count<char>() - 1 == item.Name().IndexOf('#');
		}

		private bool TryGetIndexedItemNameAndIndex(IProjectItem item, out string parentName, out int index)
		{
			bool result = false;
			parentName = "";
			index = 0;
			int num = item.Name().IndexOf('#');
			if (num > 0 && num < item.Name().Count<char>())
			{
				// The parent name keeps the '#', so it matches the names IsIndexedParentName
				// accepts.
				parentName = item.Name().Substring(0, num + 1);
				string value = item.Name().Substring(num + 1);
				result = int.TryParse(value, out index);
				// A failed parse leaves index at 0, so it is logged here as well.
				if (index < 1)
				{
					IconLayout.trace.TraceEvent(TraceEventType.Error, 0, "GetIndexedItemNameAndIndex: item name must contain a valid number string after '#' character, or resulting parsed index must be greater that zero.");
					result = false;
				}
			}
			return result;
		}
	}
}
