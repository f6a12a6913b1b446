using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using PRIRORA.AssignerInterface;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using Xunit;

namespace PRIRORA.Tests.AssignerInterface
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class EchoAssignerService : KeepAliveService, IAssignerService
    {
        public int AssignerServiceVersion() => 3;

        public void SendMessage(string mess)
        {
            OperationContext.Current.GetCallbackChannel<IAssignerServiceCallback>().ReturnMessage("echo " + mess);
        }

        public ServerSubscriptionReplyArgs UpdateSubscription(ClientSubscriptionRequestArgs clientArgs)
        {
            return new ServerSubscriptionReplyArgs { ClientId = 7, ServerMessage = "subscribed" };
        }

        public int CreateProxyControl(int clientInstanceId, int functionHandle, FunctionId functionId) => functionHandle;

        public void BatchInput(int clientInstanceId, AssignerBatchSend batch) { }

        public long GetServerTicks(long clientTicks) => clientTicks + 1;

        public void TellSeverWereAlive(int clientInstanceId) { }
    }

    [CallbackBehavior(UseSynchronizationContext = false)]
    public class MessageCollector : KeepAliveService, IAssignerServiceCallback
    {
        public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();

        public int AssignerServiceCallbackVersion() => 1;
        public void ReturnMessage(string mess) => Messages.Add(mess);
        public void ReturnProxyDisplayMessage(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, int functionHandle, MsgEventArgs e) { }
        public void ReturnProxyAllDisplayMessage(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, int functionHandle, MsgEventArgs e) { }
        public void ReturnBatch(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, AssignerBatchSend batch) { }
        public void PleaseResynchronise(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation) { }
    }

    [Collection("HostNetwork")]
    public class AssignerServiceContractTests
    {
        [Fact]
        public void AClientSessionCallsTheServiceAndGetsItsCallbacks()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var address = new Uri($"net.tcp://127.0.0.1:{port}/AssignerService");

            var host = new ServiceHost(typeof(EchoAssignerService));
            host.AddServiceEndpoint(typeof(IAssignerService), DefaultBindings.MakeDefaultTcpBinding(), address);
            host.Open();

            var callback = new MessageCollector();
            var factory = new DuplexChannelFactory<IAssignerService>(new InstanceContext(callback), DefaultBindings.MakeDefaultTcpBinding(),
                                                                     new EndpointAddress(address));
            try
            {
                var client = factory.CreateChannel();
                Assert.Equal(3, client.AssignerServiceVersion());

                Assert.Equal(7, client.UpdateSubscription(new ClientSubscriptionRequestArgs()).ClientId);
                Assert.Equal(42L, client.GetServerTicks(41));
                Assert.StartsWith("Keep alive reply", client.KeepAlive("are you there"));

                client.SendMessage("hello");
                Assert.True(callback.Messages.TryTake(out string reply, TimeSpan.FromSeconds(10)));
                Assert.Equal("echo hello", reply);
            }
            finally
            {
                factory.Abort();
                host.Abort();
            }
        }
    }

    public class AssignerSyncronisationContextTests
    {
        [Fact]
        public void PostedWorkRunsInOrderOnTheContextsOwnThread()
        {
            using (var context = new AssignerSyncronisationContext("assigner queue"))
            {
                var seen = new BlockingCollection<string>();
                context.Post(_ => seen.Add("1 " + Thread.CurrentThread.Name), null);
                context.Post(state => seen.Add("2 " + state), "second");

                Assert.True(seen.TryTake(out string first, TimeSpan.FromSeconds(10)));
                Assert.Equal("1 assigner queue", first);
                Assert.True(seen.TryTake(out string second, TimeSpan.FromSeconds(10)));
                Assert.Equal("2 second", second);
            }
        }

        [Fact]
        public void SendReturnsOnlyAfterTheWorkHasRunOnTheQueueThread()
        {
            using (var context = new AssignerSyncronisationContext("assigner send queue"))
            {
                string ranOn = null;
                context.Send(_ => { Thread.Sleep(200); ranOn = Thread.CurrentThread.Name; }, null);

                Assert.Equal("assigner send queue", ranOn);
            }
        }

        [Fact]
        public void AFailingCallbackIsLoggedAndLaterWorkStillRuns()
        {
            using (var context = new AssignerSyncronisationContext("assigner failing queue"))
            {
                var ran = new ManualResetEventSlim();
                context.Post(_ => throw new InvalidOperationException("broken work"), null);
                context.Post(_ => ran.Set(), null);

                Assert.True(ran.Wait(TimeSpan.FromSeconds(10)));
            }
        }

        [Fact]
        public void ADisposedContextTakesNoMoreWorkAndDisposesOnce()
        {
            var context = new AssignerSyncronisationContext("assigner disposed queue");
            context.Dispose();
            context.Dispose();

            Assert.Throws<InvalidOperationException>(() => context.Post(_ => { }, null));
        }
    }
}
