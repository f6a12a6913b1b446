/*
 * Turns connection data that arrives through the assigner's display path into one summary status
 * held by a ClientConnectionStatusViewModel. HandleDisplay passes only
 * ConnectionDataValueEventArgs on to UpdateConnectionStatus, and HandlePrepare runs the same
 * routine with a newly constructed args object. UpdateConnectionStatus counts the connections in
 * each state and then sets the summary value inside the delegate it passes to UpdateUI.
 */
namespace PRIRORA.ViewModel.Connectivity
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UtilsLib;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Represents the view model for the ConnectivityStatus item.
    /// </summary>
    /// <remarks>
    /// This <see cref="AssignerControlViewModel"/> implementation can display ConnectionDatas as argument for
    /// <see cref="AssignableControl.Display(ValueEventArgs)"/>.
    /// </remarks>
    public class ConnectivityStatusViewModel : AssignerControlViewModel, IHasConnectionStatus
    {
        /// <summary>
        /// Created up front so UpdateConnectionStatus can set its Value without the property having
        /// been assigned first.
        /// </summary>
        private ClientConnectionStatusViewModel currentConnectionStatus = new ClientConnectionStatusViewModel();

        /// <summary>
        /// Gets or sets the current connection status that this view model representing.
        /// </summary>
        public ClientConnectionStatusViewModel CurrentConnectionStatus
        {
            get { return this.currentConnectionStatus; }
            set
            {
                // The change notification is raised on every assignment, including when the same
                // instance is assigned again.
                this.currentConnectionStatus = value;
                this.OnPropertyChanged("CurrentConnectionStatus");
            }
        }

        public ConnectivityStatusViewModel()
        {
        }

        private void UpdateConnectionStatus(ConnectionDataValueEventArgs connectionData)
        {
            // These counts are computed in the loop and then captured by the UpdateUI delegate,
            // which reads them later.
            int onlineCount = 0, missingCount = 0;

            PriroraAssert.Assert(connectionData != null);

            foreach (ConnectivityClientConnectionData n in connectionData.Connections)
            {
                // Null entries in Connections are skipped and count toward neither total.
                if (n != null)
                {
                    // Online if one connection is online
                    onlineCount += n.ClientStatus == ClientConnectionStatus.ConnectedOk ? 1 : 0;

                    // Missing if one connection is missing
                    missingCount += n.ClientStatus == ClientConnectionStatus.AwaitingAuthorisation ? 1 : 0;
                }
            }

            // Any online connection outranks any awaiting one. For example, one ConnectedOk and
            // three AwaitingAuthorisation entries give ConnectedOk. Zero of both, which includes
            // an empty list, gives Disconnected.
            this.UpdateUI(delegate
            {
                if (onlineCount > 0)
                {
                    // Only Value on the existing status object changes, so no
                    // CurrentConnectionStatus notification is raised here.
                    this.CurrentConnectionStatus.Value = ClientConnectionStatus.ConnectedOk;
                }
                else if (missingCount > 0)
                {
                    this.CurrentConnectionStatus.Value = ClientConnectionStatus.AwaitingAuthorisation;
                }
                else
                {
                    // nope, offline
                    this.CurrentConnectionStatus.Value = ClientConnectionStatus.Disconnected;
                }
            });
        }

        #region Overrides of AssignerControlViewModel

        protected override void HandleDisplay(ValueEventArgs e)
        {
            // Args of any other type are ignored and leave the current status unchanged.
            ConnectionDataValueEventArgs connectionDataValueEventArgs = e as ConnectionDataValueEventArgs;

            if (connectionDataValueEventArgs != null)
            {
                this.UpdateConnectionStatus(connectionDataValueEventArgs);
            }
        }

        protected override void HandlePrepare(PrepareEventArgs e)
        {
            this.UpdateConnectionStatus(new ConnectionDataValueEventArgs());
        }
        #endregion
    }
}
