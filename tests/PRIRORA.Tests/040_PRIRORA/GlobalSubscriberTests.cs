using System.Threading;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using SolteRen.ConMon;
using Xunit;
using Client = PRIRORA.DanteDotNet.ConMon.Client;
using ClientConfig = PRIRORA.DanteDotNet.ConMon.ClientConfig;

namespace PRIRORA.Tests.DanteDotNet
{
    [Collection("Console")]
    public class GlobalSubscriberTests
    {
        [Fact]
        public void AGlobalUnsubscribeThatKeepsFailingIsResentOnlyTenTimes()
        {
            DanteTestBed.Start();
            var config = new ClientConfig("ddn-global-unsubscribe", VendorMessageHandlerCollection.Instance, null) { RequestLimit = 40 };
            var client = new Client(config, DapiEnvironmentAccessor.Instance.DapiEnvironment, DanteAPI.DanteRuntime);
            client.AutoConnect();
            DanteTestBed.WaitFor(() => client.State == ClientState.Connected, "the client connected");
            try
            {
                var request = new GlobalSubscriptionRequest(ChannelType.KeepAlive);
                Assert.True(client.GlobalSubscriber.GlobalUnsubscribe(request));

                DanteTestBed.WaitFor(() => request.ResponseCount >= 10, "ten responses");
                Thread.Sleep(500);
                Assert.Equal(10u, request.ResponseCount);
                Assert.False(request.WasSuccessful);
            }
            finally
            {
                client.Disconnect();
            }
        }
    }
}
