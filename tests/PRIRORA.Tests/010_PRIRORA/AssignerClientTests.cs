using System;
using PRIRORA.AssignerClientLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AssignerNetworked
{
    [Collection("HostNetwork")]
    public class AssignerClientTests
    {
        private sealed class NoAssigner : ISupportsAssignerClient
        {
            public bool ReassignToService(ServerLocation location) => true;
            public bool WaitForProxyFunctionsToConnect(ServerLocation location, int timeout) => true;
            public void ClearAllProxyFuncControlHandles(ServerLocation location, bool flag) { }
            public void InjectProxyAllDisplayMessage(ServerLocation location, int instanceId, MsgEventArgs message) { }
            public void InjectProxyDisplayMessage(ServerLocation location, int instanceId, MsgEventArgs message) { }
            public void HandleBatchDisplay(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, AssignerBatchSend batch) { }
        }

        /// <summary>
        /// No machine is chosen for the tablet bridge, so the client finds no service to subscribe to.
        /// </summary>
        [Fact]
        public void AClientWithNoServiceToSubscribeToMakesNoProxyControl()
        {
            var client = new AssignerClient(ServerLocation.TabletBridge, new NoAssigner(), ComponentType.AudioServer, Singleton<HostNetworkInfo>.Instance,
                                            NetworkComponentType.LiveTabletBridge, false);

            Assert.False(client.ConnectedAndSubscribed());
            Assert.Equal(-1, client.CreateProxyControl(3, new FunctionId("Level", AssignerRegularity.PerConsole, 0, 0)));
            Assert.Equal(1, client.ServiceVersion);
        }
    }
}
