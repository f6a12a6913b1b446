/*
 * Gives work elements that are bound to one proxy client some shared helpers. CleanCommand runs a
 * status query child on the calling thread and returns the items that are not layouts. HideView
 * creates one wait-for-load child per status item. SplitProcess picks out the project entries for
 * a status item: those with the same name that belong to this client, plus the sorted sub-items
 * when the item is a project.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.DirectData;

namespace Project {
	internal abstract class ImageSettings : IconStream {
		private ControlManager reasonEnabled;

		protected ImageSettings(IconStream parent, string jobName, ControlManager proxy)
			: base(parent, jobName) {
			this.Proxy = proxy;
		}

		protected ControlManager Proxy {
			get { return reasonEnabled; }
			set { reasonEnabled = value; }
		}
		/// <summary>
		/// Each PathTree is created with this element as its parent, so it is already registered as
		/// a child and counts toward progress. The returned list is not run here.
		/// </summary>
		protected IEnumerable<PathTree> HideView(IEnumerable<PRIRORA.NetworkTypes.DirectData.ProjectItemStatusData> sendingItems)
		{
			List<PathTree> result = new List<PathTree>();
			foreach (
				PRIRORA.NetworkTypes.DirectData.ProjectItemStatusData sendingItem in sendingItems)
			{
				ClientWaitForLoadCompletionWorkrequest waitForLoadCompletionWorkrequest =
					new ClientWaitForLoadCompletionWorkrequest(sendingItem.ItemName,
						Proxy.Details.TagName);
				PathTree wfl = new PathTree(this, "Wait for Load/Clear finish on item " + sendingItem.ItemName, Proxy,
					waitForLoadCompletionWorkrequest);
				result.Add(wfl);
			}
			return result;
		}
		protected List<PRIRORA.NetworkTypes.DirectData.ProjectItemStatusData> CleanCommand() {
			PathTree getItemsWr = new PathTree(this, "Get project items status", Proxy,
				new ClientGetItemsStatusWorkRequest(Proxy.Details.TagName, default(ItemsGetMode)));
			// Runs synchronously, so OutputData is complete when it is read on the next line.
			getItemsWr.IncreaseStore();
			// Entries in OutputData that are not ProjectItemStatusData are ignored.
			var items = getItemsWr.OutputData.OfType<PRIRORA.NetworkTypes.DirectData.ProjectItemStatusData>()
				.Where(reasonProcess=>reasonProcess.ItemType != PRIRORA.NetworkTypes.DirectData.ProjectItemType.Layout);
			return items.ToList();
		}

		/// <summary>
		/// Get list of files and one layout or output, including sub items
		/// </summary>
		protected IEnumerable<PRIRORA.NetworkTypes.DirectData.ProjectItemData> SplitProcess(
			IEnumerable<PRIRORA.NetworkTypes.DirectData.ProjectItemData> sendingMsgs,
			PRIRORA.NetworkTypes.DirectData.ProjectItemStatusData activeFont)
		{
			// Each entry is cast to ProjectItemFsData only after its name matches, and a matching
			// entry of another type throws InvalidCastException.
			List<PRIRORA.NetworkTypes.DirectData.ProjectItemData> dataItems =
				sendingMsgs.Where(dataResult => dataResult.ItemName == activeFont.ItemName && ((PRIRORA.NetworkTypes.DirectData.ProjectItemFsData)dataResult).ClientName == Proxy.Details.DataName).ToList();
			if (activeFont.ItemType == PRIRORA.NetworkTypes.DirectData.ProjectItemType.Project)
			{
				// Any entry whose name starts with the project name counts as a sub-item, except
				// the project entry itself. For example, project "Prj" takes "Prj\a.dat".
				// Sub-items are not filtered by client name.
				var childs =
					sendingMsgs.Where((dataResult) => ((PRIRORA.NetworkTypes.DirectData.ProjectItemFsData)dataResult).ItemName.StartsWith(activeFont.ItemName) && ((PRIRORA.NetworkTypes.DirectData.ProjectItemFsData)dataResult).ItemName != activeFont.ItemName).ToList();
				// The sorted sub-items are appended after the item's own entries, so a caller
				// taking the first result gets the item itself.
				childs = childs.OrderBy(dataResult=>((PRIRORA.NetworkTypes.DirectData.ProjectItemFsData)dataResult).ItemName, Utils.EmulatorFactoryAspectToken.queryID).ToList();
				dataItems.AddRange(childs);
			}
			return dataItems;
		}
	}
}
