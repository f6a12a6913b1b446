using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;

namespace Project
{
	/// <summary>
	/// Support closing specified network client(s).
	/// </summary>
	internal class MemoryScopeSymbolSite : ClearClientsWorkElement
	{
		private readonly List<ProxyClient> clients;

		public MemoryScopeSymbolSite(int workId, string workName, List<ProxyClient> clients)
			: base(workId, workName, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData)
		{
			this.clients = clients;
		}

		protected override void DoTheWork()
		{
			// Filter supported clients from the list.
			var readyClients = clients.Where(proxy => proxy.CommsReady && proxy.Details.AssignedToData()).ToList();

			if (readyClients.Count > 0)
			{
				// Add approved clients if any.
				AddClients(readyClients);
				// The base work runs only when at least one client qualifies, so an empty or
				// all-unready list does nothing.
				base.DoTheWork();
			}
		}
	}
}
