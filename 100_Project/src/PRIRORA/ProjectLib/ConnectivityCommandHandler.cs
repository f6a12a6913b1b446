/*
 * Turns connectivity commands from the assigner into calls on a ProjectServiceCallbackHandler. An
 * automatic event control is assigned by name to PendingConnectivityCommand. On each display
 * change, a connect-local or connect-remote command connects to the service and a disconnect
 * command disconnects from it.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ProjectLib
{
    public class ConnectivityCommandHandler
    {
        private readonly ProjectServiceCallbackHandler handler;
        private readonly AssignerLib.AutoEventAssignerControl assignerControl = new AutoEventAssignerControl("Automatic");

        public ConnectivityCommandHandler(ProjectServiceCallbackHandler handler)
        {
            this.handler = handler;
            assignerControl.DisplayChanged += OnDisplayChanged;
            Assigner.TheAssigner.AssignByName(assignerControl, "PendingConnectivityCommand", AssignerRegularity.PerConsole, 0, 0);
        }

        private void OnDisplayChanged(object sender,ValueEventArgs e)
        {
            // Event args of any other type, a null handler, or any other command value are
            // ignored.
            ServerConnectionChangeValueEventArgs value = e as ServerConnectionChangeValueEventArgs;
            if (value != null && this.handler != null)
            {
                if (value.Command == ServerConnectivityCommand.ConnectToLocal ||
                    value.Command == ServerConnectivityCommand.ConnectToRemote)
                {
                    this.handler.ConnectToService();
                }
                else if (value.Command == ServerConnectivityCommand.Disconnect)
                {
                    this.handler.DisconnectFromService();
                }
            }
        }
    }
}
