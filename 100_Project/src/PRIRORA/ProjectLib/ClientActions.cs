using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
	// ClientActions
	//
	// Manage client actions that are not driven by commands, etc.
	//
	public class ClientActions
	{
		private readonly Server _server;

		public ClientActions( Server server )
		{
			_server = server;
			// The handlers are never detached, so the server's client collection keeps this object
			// alive for as long as it exists.
			_server.Clients.ProxyClientAdded   += NewClientAdded;
			_server.Clients.ProxyClientTagNameChanged += CommitItemStatus;
		}

		// Track number of Component Connections
		private void NewClientAdded( object sender, EventArgs e )
		{
			ProxyClient client = sender as ProxyClient;
			// Look for a new connection from a local LocalWebClient app.
			if (client != null && client.Details.IsLocal && client.Details.Type == ComponentType.FrontPanel && client.Details.NetworkIndex == 1)
			{
				// Listeners are notified before the clear starts.
				LocalFPClientUnsubscribed?.Invoke(this, EventArgs.Empty);

				_server.UserClearAll("Local Server Code");
			}
		}

		public event EventHandler LocalFPClientUnsubscribed;

		// One of our clients has committed something
		private void CommitItemStatus( object sender, EventArgs e )
		{
			ProxyClient client = sender as ProxyClient;
			// Clients not assigned to data are ignored.
			if (client != null && client.Details.AssignedToData())
			{
				Singleton<Project>.Instance.Server.RestoreClient( client );
			}
		}

	}
}
