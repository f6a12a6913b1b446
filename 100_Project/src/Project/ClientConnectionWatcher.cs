/*
 * Reacts to two events on the server's client collection. When the sender is the local ClientSdi
 * client with NetworkIndex 1, it raises LocalMainClientEvent and then calls DisposeTemplate. When
 * a client passes its ConnectWindow check, it is handed to ListMemory on the singleton's server.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System;
namespace Project
{
    public class ClientConnectionWatcher
    {
        private readonly DockingPaneTokenRegistryTree server;
        public ClientConnectionWatcher(DockingPaneTokenRegistryTree server)
        {
            this.server = server;
            this.server.Clients.childUrl   += OnLocalMainClientEvent;
            this.server.Clients.parentVersion += OnClientReady;
        }
        public event EventHandler LocalMainClientEvent;
        private void OnLocalMainClientEvent(object sender, EventArgs e)
        {
            var client = sender as DeviceEventArgsRegistryTree;
            // A sender that is not a DeviceEventArgsRegistryTree becomes null and is ignored, as
            // is any client that fails one of the three checks.
            if (client != null && client.Details.IsLocal && client.Details.Type == ComponentType.ClientSdi && client.Details.NetworkIndex == 1)
            {
                LocalMainClientEvent?.Invoke(this, EventArgs.Empty);
                server.DisposeTemplate();
            }
        }
        private void OnClientReady(object sender, EventArgs e)
        {
            var client = sender as DeviceEventArgsRegistryTree;
            if (client != null && client.Details.ConnectWindow())
            {
                Singleton<NodeRegistryTree>.Instance.Server.ListMemory(client);
            }
        }
    }
}
