using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;

namespace Project
{
	/// <summary>
	/// Issue clear-for-load command to the list of supplied clients.
	/// </summary>
	class ClearForLoadWorkElement : ClearClientsWorkElement
	{
		readonly List<ProxyClient>	clients;

		public ClearForLoadWorkElement(int workId, string description, List<ProxyClient> clients) : base(workId, description, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData)
		{
			this.clients = clients;
		}

		protected override void DoTheWork()
		{
			// Only clients that are ready for communication and assigned to data are cleared. The
			// others are skipped.
			var pclist = clients.Where((o) => o.CommsReady && o.Details.AssignedToData()).ToList();

			// cull the list so we only send clear for load if something is actually loaded
			if (pclist.Count > 0)
			{
				AddClients(pclist);
				base.DoTheWork();
			}
		}
	}

	/// <summary>
	/// Base for selecting the project item data that belongs to an item.
	/// </summary>
	abstract class InformationServiceBase
	{
		ProxyClientDetails		proxyDetails;

		protected abstract bool IsMatchingItem(BinaryProjectItemData data, string itemName);

		/// <summary>
		/// Protected CTor.
		/// </summary>
		protected InformationServiceBase()
		{
		}

		/// <summary>
		/// The proxy client details class for the client being acted upon.
		/// </summary>
		protected ProxyClientDetails ProxyDetails
		{
			get { return proxyDetails; }
			set { proxyDetails = value; }
		}

		#region IInformationService Members

		/// <summary>
		/// Returns the data matching the indicated item, followed for indexed items by the data of all its children in natural order.
		/// </summary>
		public IEnumerable<BinaryProjectItemData> SelectItemData(IEnumerable<BinaryProjectItemData> data, ProjectItemStatusData status)
		{
			// Matches use the derived class's rule and keep the input order.
			var ret = data.Where((o) => IsMatchingItem(o, status.ItemName)).ToList();

			if (status.ItemType == ProjectItemType.Indexed)
			{
				// get all child indices and add them to the result set
				var children = data.Where((o) => o.ItemName.StartsWith(status.ItemName) && o.ItemName != status.ItemName).ToList(); // contains all children in random index order
				// Natural order puts "Test#2" before "Test#10", where plain string order would put
				// "Test#10" first.
				children = children.OrderBy((o) => o.ItemName, NaturalSortComparer.AscendingCaseSensitive).ToList();  // forces the index values to be ordered naturally
				ret.AddRange(children);
			}

			return ret;
		}

		#endregion
	}
}
