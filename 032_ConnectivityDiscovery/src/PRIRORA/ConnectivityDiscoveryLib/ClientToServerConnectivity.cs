using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// The front panel's connection to its local audio server: connecting lets the audio server be
    /// found on any machine again, under this panel's own network index; disconnecting chooses no
    /// machine for it, so its clients disconnect, and clears the surface id.
    /// </summary>
    public class ClientToServerConnectivity
    {
        private static readonly SeverityTraceSource localTrace = new SeverityTraceSource("ClientToServerConnectivity", SourceLevels.Warning, true, false);

        public void DoServerConnectionCommand(ServerConnectivityCommand cmd)
        {
            SeverityTraces.UserActionAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "Connectivity command \"{0}\" actioned from GUI", cmd);

            switch (cmd)
            {
                case ServerConnectivityCommand.ConnectToLocal:
                    NetworkConnectionManager.Instance.SetConnectionIndex(NetworkGroupManager.Instance.GetNetworkIndex());
                    NetworkConnectionManager.Instance.ClearMachineIpAddressForComponentType(ConnectionUtilities.MyAudioServerType());
                    break;

                case ServerConnectivityCommand.Disconnect:
                    NetworkConnectionManager.Instance.SetNoMachineMachineForComponentType(ConnectionUtilities.MyAudioServerType());
                    NetworkConnectionManager.Instance.ClearSurfaceId();
                    break;

                default:
                    localTrace.TraceEvent(TraceEventType.Warning, 0, "DoServerConnectionCommand: Can't handle server command {0}", cmd);
                    break;
            }
        }
    }
}
