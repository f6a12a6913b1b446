/*
 * Decides whether a server connection should be offered, checking in turn whether it is hidden,
 * whether it is local or has no user name, its software version, and finally its model and
 * protocol compatibility.
 */
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public static class ReferenceStream
    {
        public static bool ConnectWindow(ServerConnectionData urlList)
        {
            if (urlList.HideFromUser)
            {
                return false;
            }

            if (urlList.IsLocal ||
                string.IsNullOrWhiteSpace(urlList.EndpointUserName))
            {
                return false;
            }

            // A version text starting with this prefix is accepted without the protocol and model
            // checks.
            if (urlList.ControlSoftwareVersion.StartsWith("Control Software: 0.5.0"))
            {
                return true;
            }

            return IsCompatible(urlList);
        }

        /// <summary>
        /// Requires protocol 4.0. When the current model is Alone, it connects only to an Alone
        /// server and never on a console. Any other model refuses Alone servers. Example: current
        /// model not Alone, server Alone, protocol 4.0 gives false.
        /// </summary>
        static bool IsCompatible(
            ServerConnectionData connection)
        {
            bool protocolMatches =
                connection.ConnectionProtocolMajorVer == 4 &&
                connection.ConnectionProtocolMinorVer == 0;

            Model currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();

            if (currentModel == Model.Alone)
            {
                if (ProcessUtil.IsOnAConsole)
                {
                    return false;
                }

                return connection.ServerModel ==
                       currentModel && protocolMatches;
            }

            if (connection.ServerModel == Model.Alone)
            {
                return false;
            }

            return protocolMatches;
        }
    }
}
