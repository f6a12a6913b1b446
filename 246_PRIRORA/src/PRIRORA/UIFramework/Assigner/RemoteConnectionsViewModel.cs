using System;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// The remote part of the connectivity page (written from its callers, 193's
    /// ConnectivityViewModel and 110's RemoteLoginDialogHandler). Its "RemoteConnections" control
    /// shows the servers of the front panel's server list, and its "ConnectionCommandInput" control
    /// sends the connectivity commands (RemoteServerCommandData) for them; the server that is
    /// connected, or that awaits a password, is the current remote server.
    /// </summary>
    public class RemoteConnectionsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly RemoteControl serverList;

        private readonly RemoteControl commandInput;

        private RemoteMachineListValueEventArgs lastServerList;

        private string localIpAddress;

        public RemoteConnectionsViewModel()
        {
            this.ConnectionData = new RemoteConnectionData(null);
            this.AddChildren(this.serverList = new RemoteControl(this.OnServerListDisplay),
                             this.commandInput = new RemoteControl(null));
        }

        public event EventHandler RemoteServerRequiresPasswordChanged;

        public RemoteConnectionData ConnectionData { get; private set; }

        public bool RemoteServerRequiresPassword { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControl(this.serverList, "RemoteConnections");
            assignerScope.BuildAssignerControl(this.commandInput, "ConnectionCommandInput");
        }

        /// <summary>
        /// The console's own address: a server listed at it is this machine, not a remote one.
        /// </summary>
        public void LocalIpAddressChanged(string ipAddress)
        {
            this.localIpAddress = ipAddress;
            this.UpdateCurrentRemoteServer();
        }

        /// <summary>
        /// Sends the password to the current remote server, with the SetRemotePassword command.
        /// </summary>
        public void SetPasswordForRemoteServer(string password)
        {
            this.SendCommand(ServerConnectivityCommand.SetRemotePassword, "Password", password);
        }

        public void DisconnectCurrentRemoteServer()
        {
            this.SendCommand(ServerConnectivityCommand.Disconnect, "Disconnect", null);
        }

        private void SendCommand(ServerConnectivityCommand command, string name, string password)
        {
            RemoteServerData server = this.ConnectionData.CurrentRemoteServer;
            if (server == null || this.commandInput.EventAssignerControl == null)
            {
                return;
            }

            var commandData = new RemoteServerCommandData(server, command, name) { ConnectionPassword = password };
            this.commandInput.EventAssignerControl.Send(new RemoteMachineCommandValueEventArgs(commandData));
        }

        private void OnServerListDisplay(ValueEventArgs e)
        {
            var serverList = e as RemoteMachineListValueEventArgs;
            if (serverList != null)
            {
                this.lastServerList = serverList;
                this.UpdateCurrentRemoteServer();
            }
        }

        private void UpdateCurrentRemoteServer()
        {
            var servers = (this.lastServerList?.MachineDataList ?? Enumerable.Empty<RemoteMachineData>())
                .OfType<RemoteServerData>()
                .Where(s => s.IpAddress != this.localIpAddress)
                .ToList();
            RemoteServerData current = servers.FirstOrDefault(s => s.AwaitingPassword)
                                       ?? servers.FirstOrDefault(s => s.Connected);
            this.ConnectionData = new RemoteConnectionData(current);

            bool requiresPassword = current != null && current.AwaitingPassword;
            if (requiresPassword != this.RemoteServerRequiresPassword)
            {
                this.RemoteServerRequiresPassword = requiresPassword;
                this.RemoteServerRequiresPasswordChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// One of the page's two controls: the server list shows, the command input sends.
        /// </summary>
        private sealed class RemoteControl : AssignerControlViewModel
        {
            private readonly Action<ValueEventArgs> display;

            public RemoteControl(Action<ValueEventArgs> display)
            {
                this.display = display;
            }

            protected override void HandleDisplay(ValueEventArgs valueEventArgs)
            {
                this.display?.Invoke(valueEventArgs);
            }
        }
    }
}
