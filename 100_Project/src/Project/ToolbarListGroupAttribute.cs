using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
	// Clears client data, restricted to the connected clients that are assigned to data
	class ToolbarListGroupAttribute: ClearClientsWorkElement
	{
		readonly List<ProxyClient> clients;

		public ToolbarListGroupAttribute(int id, string name, List<ProxyClient> clientList) :
			base(id, name, ClearWaitBehaviour.WaitForAsyncTasks, ClearDataBehaviour.ClearClientAndFsData)
		{
			clients = clientList;
		}

		protected override void DoTheWork()
		{
			// get all the clients with assigned rows, that have a comms channel just in case the work element does
			// a remote command
			var connectedClients = clients.Where((client) => (client.CommsReady && client.Details.AssignedToData())).ToList();

			// With no eligible clients the base work is never run.
			if (connectedClients.Any())
			{
				// since there is something to do....
				AddClients(connectedClients);

				base.DoTheWork();
			}
		}
	}

}
