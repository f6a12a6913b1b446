using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.ConnectivityDiscovery
{
    /// <summary>
    /// The name service a server publishes so that clients finding it can show its name, model,
    /// software version and protocol version, and hide it when asked.
    /// </summary>
    [Collection("HostNetwork")]
    public class ServerNameServiceTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void ClientReadsServerDetailsOverTcp()
        {
            var service = new ServerNameService(8, 3) { CurrentModel = Model.L300, CurrentVersionString = "1.2.3", HideFromUser = true };
            var address = new Uri($"net.tcp://127.0.0.1:{FreePort()}/ServerNameService");
            var host = new ServiceHost(service);
            host.AddServiceEndpoint(typeof(IServerNameService), new NetTcpBinding(SecurityMode.None), address);
            host.Open();
            var factory = new ChannelFactory<IServerNameService>(new NetTcpBinding(SecurityMode.None), new EndpointAddress(address));
            try
            {
                IServerNameService client = factory.CreateChannel();
                Assert.Equal(service.CurrentName, client.GetName());
                Assert.Equal(Model.L300, client.GetModel());
                Assert.Equal("1.2.3", client.GetControlSoftwareVersion());
                Assert.Equal(8, client.GetConnectionProtcolMajorVersion());
                Assert.Equal(3, client.GetConnectionProtcolMinorVersion());
                Assert.True(client.GetHideFromUser());
                ((ICommunicationObject)client).Abort();
            }
            finally
            {
                factory.Abort();
                host.Abort();
            }
        }
    }
}
