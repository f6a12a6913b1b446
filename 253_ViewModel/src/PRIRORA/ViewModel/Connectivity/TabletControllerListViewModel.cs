namespace PRIRORA.ViewModel.Connectivity
{
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.TabletBridge;
    using PRIRORA.UIFramework.Assigner;

    /// <summary>
    /// The tablet controllers that the tablet bridge's connection function ("ControllerConnFunc")
    /// displays, folded into one connection status: online when a tablet is connected, active or
    /// controlling, missing when one is still joining (awaiting authorisation, password or
    /// engineering mode acceptance, or pending), offline otherwise.
    /// </summary>
    public class TabletControllerListViewModel : AssignerControlViewModel, IHasConnectionStatus
    {
        private readonly ClientConnectionStatusViewModel currentConnectionStatus = new ClientConnectionStatusViewModel();

        private List<TabletConnectionData> connections = new List<TabletConnectionData>();

        public ClientConnectionStatusViewModel CurrentConnectionStatus
        {
            get { return this.currentConnectionStatus; }
        }

        public IReadOnlyList<TabletConnectionData> Connections
        {
            get { return this.connections; }
        }

        protected override void HandleDisplay(ValueEventArgs e)
        {
            var tabletData = e as TabletDataValueEventArgs;
            if (tabletData == null)
            {
                return;
            }

            var list = new List<TabletConnectionData>();
            int onlineCount = 0, missingCount = 0;
            foreach (var tablet in tabletData.Connections ?? new List<TabletConnectionData>())
            {
                if (tablet == null)
                {
                    continue;
                }

                list.Add(tablet);
                switch (tablet.ClientStatus)
                {
                    case TabletConnectionStatus.Connected:
                    case TabletConnectionStatus.Active:
                    case TabletConnectionStatus.Controlling:
                        onlineCount++;
                        break;
                    case TabletConnectionStatus.AwaitingAuthorisation:
                    case TabletConnectionStatus.JoinedAwaitingPassword:
                    case TabletConnectionStatus.AwaitingAcceptEngMode:
                    case TabletConnectionStatus.Pending:
                        missingCount++;
                        break;
                }
            }

            this.UpdateUI(delegate
            {
                this.connections = list;
                this.OnPropertyChanged("Connections");
                this.CurrentConnectionStatus.Value = onlineCount > 0
                    ? ClientConnectionStatus.ConnectedOk
                    : missingCount > 0 ? ClientConnectionStatus.AwaitingAuthorisation : ClientConnectionStatus.Disconnected;
            });
        }
    }
}
