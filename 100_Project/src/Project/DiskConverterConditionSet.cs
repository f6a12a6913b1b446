/*
 * Clears a supplied list of clients through the base clear element, waiting for async tasks and
 * clearing both client and file-system data, but only for clients that are comms-ready and
 * assigned to data.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;

namespace Project
{
	#region ClearProjectClientsWorkElement
	/// <summary>
	/// Clear project work element specialised for project clients removal.
	/// </summary>
	class DiskConverterConditionSet : ClearClientsWorkElement
	{
		private readonly List<ProxyClient> clients;

		public DiskConverterConditionSet(int id, string name, List<ProxyClient> clients)
			: base(id, name, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData)
		{
			this.clients = clients;
		}

		protected override void DoTheWork()
		{
            // The filter runs when the work runs, so client state at that moment decides who is
            // cleared; with no qualifying client the base work is skipped entirely.
            var readyClients = clients.Where(client => client.CommsReady && client.Details.AssignedToData()).ToList();
			if (readyClients.Count > 0)
			{
				AddClients(readyClients);
				base.DoTheWork();
			}
		}
	}
	#endregion
}
