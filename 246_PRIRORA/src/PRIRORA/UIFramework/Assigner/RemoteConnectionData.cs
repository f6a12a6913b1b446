using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// What the remote connections page knows of its link to a remote server: the server it is
    /// connected to, or connecting to (written from RemoteLoginDialogHandler, its caller).
    /// </summary>
    public class RemoteConnectionData
    {
        public RemoteConnectionData(RemoteServerData currentRemoteServer)
        {
            CurrentRemoteServer = currentRemoteServer;
        }

        /// <summary>The server connected or awaiting a password, or null when there is none.</summary>
        public RemoteServerData CurrentRemoteServer { get; private set; }
    }
}
