using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerClientLib
{
    /// <summary>
    /// What an assigner offers the AssignerClients it owns: each client hands the service's
    /// callbacks for its server location to it, and asks it to remake its proxies once subscribed.
    /// </summary>
    public interface ISupportsAssignerClient
    {
        /// <summary>
        /// Recreates the proxy controls and remote assignments for the location after (re)subscribing.
        /// </summary>
        bool ReassignToService(ServerLocation location);

        bool WaitForProxyFunctionsToConnect(ServerLocation location, int timeout);

        /// <summary>
        /// Clears the handles of the location's proxy functions after the connection has dropped.
        /// </summary>
        void ClearAllProxyFuncControlHandles(ServerLocation location, bool flag);

        void InjectProxyAllDisplayMessage(ServerLocation location, int instanceId, MsgEventArgs message);

        void InjectProxyDisplayMessage(ServerLocation location, int instanceId, MsgEventArgs message);

        void HandleBatchDisplay(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, AssignerBatchSend batch);
    }
}
