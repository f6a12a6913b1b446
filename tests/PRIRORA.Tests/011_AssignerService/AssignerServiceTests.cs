using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.ServiceModel;
using PRIRORA.AssignerService;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AssignerServiceTests
{
    /// <summary>
    /// The console side that the service hands its subscribers and inputs to.
    /// </summary>
    public class RecordingAssigner : ISupportsAssignerService
    {
        public readonly BlockingCollection<AssignerServiceSubscriberInfo> Added = new BlockingCollection<AssignerServiceSubscriberInfo>();
        public readonly BlockingCollection<int> Removed = new BlockingCollection<int>();
        public readonly BlockingCollection<Tuple<int, AssignerBatchSend>> Inputs = new BlockingCollection<Tuple<int, AssignerBatchSend>>();

        /// <summary>
        /// A subscriber whose surface has this index is refused, as when the console cannot take it.
        /// </summary>
        public const int RefusedIndex = 99;

        public void AddSubscriberInstance(AssignerServiceSubscriberInfo assignerServiceSubscriberInfo)
        {
            if (assignerServiceSubscriberInfo.ConnectionData.Index == RefusedIndex)
            {
                throw new InvalidOperationException("subscriber refused");
            }
            Added.Add(assignerServiceSubscriberInfo);
        }
        public void RemoveSubscriberInstance(int clientInstanceId) => Removed.Add(clientInstanceId);
        public int CreateProxyControl(int clientInstanceId, int functionHandle, FunctionId functionId) => functionHandle + 1000;
        public void ExpireProxyControl(int clientInstanceId, int controlHandle, int functionHandle, FunctionId functionId) { }
        public void HandleBatchInput(int clientInstanceId, AssignerBatchSend batch) => Inputs.Add(Tuple.Create(clientInstanceId, batch));
        public void MakeAssignmentForClient(int clientInstanceId, ControlId controlId, FunctionId functionId, AssignerFunctionLocation functionLocation) { }
        public void SendStatusMessage(MsgEventArgs message) { }
    }

    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class RecordingClient : KeepAliveService, IAssignerServiceCallback
    {
        public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();
        public readonly BlockingCollection<AssignerBatchSend> Batches = new BlockingCollection<AssignerBatchSend>();

        public int AssignerServiceCallbackVersion() => 1;
        public void ReturnMessage(string mess) => Messages.Add(mess);
        public void ReturnProxyDisplayMessage(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, int functionHandle, MsgEventArgs e) { }
        public void ReturnProxyAllDisplayMessage(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, int functionHandle, MsgEventArgs e) { }
        public void ReturnBatch(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, AssignerBatchSend batch) => Batches.Add(batch);
        public void PleaseResynchronise(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation) { }
    }

    public class LoopbackProvider : IHostNetworkInfoProvider
    {
        public string RegisterForIpAddressChanges(EventHandler<IpAddressChangeEventArgs> args) => "127.0.0.1";
    }

    /// <summary>
    /// One assigner service for the test run, made and opened by its manager as a console does,
    /// with the TCP endpoint that remote clients use, and one client session connected to it.
    /// Tests share that session: Mono's net.tcp listener now and then misses a new connection, so
    /// the tests open as few as they can.
    /// </summary>
    public static class Server
    {
        private static readonly Lazy<AssignerServiceManager> s_manager = new Lazy<AssignerServiceManager>(() =>
        {
            // Another test's provider, if one is in place, is left alone.
            if (Singleton<HostNetworkInfo>.Instance.GetMainIpAddress() == null)
            {
                Singleton<HostNetworkInfo>.Instance.InitialiseFromHostProvider(new LoopbackProvider());
            }

            var manager = new AssignerServiceManager(Assigner, ComponentType.ControlSurface, createTcpEndpoint: true);
            manager.Service.ConnectionChanged += (s, e) => ConnectionChanges.Add(e);
            manager.Open();
            return manager;
        });

        private static readonly Lazy<Session> s_session = new Lazy<Session>(() =>
        {
            var session = new Session();
            SharedReply = session.Send(ServerConnectionCommand.Connect);
            SharedSubscriber = session.WaitForSubscriber(SharedReply.ClientId);
            return session;
        });

        public static readonly RecordingAssigner Assigner = new RecordingAssigner();
        public static readonly BlockingCollection<ConnectionEventArgs> ConnectionChanges = new BlockingCollection<ConnectionEventArgs>();

        public static PRIRORA.AssignerService.AssignerService Service => s_manager.Value.Service;

        public static Session SharedSession => s_session.Value;
        public static ServerSubscriptionReplyArgs SharedReply { get; private set; }
        public static AssignerServiceSubscriberInfo SharedSubscriber { get; private set; }

        public static Uri Address
        {
            get
            {
                var unused = s_manager.Value;
                var managed = global::PRIRORA.NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList()
                                                   .Last(s => s.ServiceTypeName == typeof(IAssignerService).ToString() && s.ProvidesTcpIpEndpoint() && s.ServiceAvailable);
                return new Uri(managed.BaseAddresses.Single());
            }
        }
    }

    /// <summary>
    /// A client session as a remote surface opens it: a duplex channel with the protobuf behaviour.
    /// </summary>
    public sealed class Session : IDisposable
    {
        private readonly DuplexChannelFactory<IAssignerService> m_factory;

        public readonly RecordingClient Callback = new RecordingClient();
        public readonly IAssignerService Channel;

        public Session()
        {
            m_factory = new DuplexChannelFactory<IAssignerService>(new InstanceContext(Callback), DefaultBindings.MakeLargeMessageTcpBinding(),
                                                                   new EndpointAddress(Server.Address));
            m_factory.Endpoint.EndpointBehaviors.Add(new ProtoBuf.ServiceModel.ProtoEndpointBehavior());
            Channel = m_factory.CreateChannel();
        }

        public ServerSubscriptionReplyArgs Send(ServerConnectionCommand command, int instanceId = 0, int? index = 1)
        {
            return Channel.UpdateSubscription(new ClientSubscriptionRequestArgs
            {
                Command = command,
                ServerLocationFromClient = ServerLocation.ControlSurface,
                ClientDetails = new EndpointConnectionData(ComponentType.MeterBridge, "bridge-host") { InstanceId = instanceId, Index = index, ConnectivityMode = "RemoteSurface" },
            });
        }

        public AssignerServiceSubscriberInfo Connect(out int clientId)
        {
            clientId = Send(ServerConnectionCommand.Connect).ClientId;
            return WaitForSubscriber(clientId);
        }

        /// <summary>
        /// Takes the batches sent back until one holds a display for the given function handle.
        /// </summary>
        public ReturnProxyDisplayBatchElem TakeDisplay(int functionHandle)
        {
            do
            {
                var elem = m_displays.FirstOrDefault(e => e.FunctionHandle == functionHandle);
                if (elem != null)
                {
                    m_displays.Remove(elem);
                    return elem;
                }
            }
            while (Callback.Batches.TryTake(out var batch, TimeSpan.FromSeconds(10)) && AddDisplays(batch));

            throw new TimeoutException("no display came back for function " + functionHandle);
        }

        private bool AddDisplays(AssignerBatchSend batch)
        {
            m_displays.AddRange(batch.Batch.OfType<ReturnProxyDisplayBatchElem>());
            return true;
        }

        private readonly System.Collections.Generic.List<ReturnProxyDisplayBatchElem> m_displays = new System.Collections.Generic.List<ReturnProxyDisplayBatchElem>();

        public AssignerServiceSubscriberInfo WaitForSubscriber(int id)
        {
            AssignerServiceSubscriberInfo subscriber;
            while (Server.Assigner.Added.TryTake(out subscriber, TimeSpan.FromSeconds(10)))
            {
                if (subscriber.ClientInstanceId == id)
                {
                    return subscriber;
                }
            }

            throw new TimeoutException("the assigner was not given the subscriber");
        }

        /// <summary>
        /// Aborted, not closed: Mono's net.tcp listener waits for the next session's preamble on a
        /// connection whose session was closed, and serves no other client meanwhile.
        /// </summary>
        public void Dispose() => m_factory.Abort();
    }

    [Collection("HostNetwork")]
    public class AssignerServiceSessionTests
    {
        [Fact]
        public void AClientThatConnectsBecomesASubscriberOfTheAssigner()
        {
            var session = Server.SharedSession;
            var reply = Server.SharedReply;

            Assert.Equal(5, session.Channel.AssignerServiceVersion());
            Assert.Equal(ServerConnectionStatus.ConnectedSuccessfully, reply.ServerStatus);
            Assert.StartsWith("Now connected to server '", reply.ServerMessage);
            Assert.True(reply.ClientId >= 0);
            Assert.Equal(new SurfaceId(ConnectivityMode.RemoteSurface, 1), Server.SharedSubscriber.SurfaceId);
            Assert.Equal(ServerLocation.ControlSurface, Server.SharedSubscriber.ClientsIdeaOfServerLocation);
            Assert.True(SpinUntil(() => Server.ConnectionChanges.Any(e => e.Connection.InstanceId == reply.ClientId
                                                                         && ((ClientConnectionData)e.Connection).ClientStatus == ClientConnectionStatus.ConnectedOk)));
        }

        [Fact]
        public void InputOfASubscriberReachesTheAssignerAndAnUnknownClientsDoesNot()
        {
            var session = Server.SharedSession;
            int clientId = Server.SharedReply.ClientId;

            Assert.Equal(1012, session.Channel.CreateProxyControl(clientId, 12, new FunctionId()));
            Assert.Equal(-1, session.Channel.CreateProxyControl(-5, 12, new FunctionId()));

            session.Channel.BatchInput(-5, new AssignerBatchSend());
            session.Channel.BatchInput(clientId, new AssignerBatchSend());
            Assert.True(Server.Assigner.Inputs.TryTake(out var input, TimeSpan.FromSeconds(10)));
            Assert.Equal(clientId, input.Item1);
        }

        [Fact]
        public void DisplayValuesAreBatchedBackToTheSubscriberWithASequenceNumber()
        {
            var session = Server.SharedSession;

            ValueEventArgs value = new IntValueEventArgs(7);
            Server.Service.BatchSpecificReturnProxyDisplay(Server.SharedSubscriber, 33, ref value);

            Assert.NotEqual(0, value.SequenceNo);
            var elem = session.TakeDisplay(33);
            Assert.Equal(7, Assert.IsType<IntValueEventArgs>(elem.Display).IntValue);
            Assert.Equal(value.SequenceNo, elem.SequenceNo);
        }

        [Fact]
        public void OnlyTimecodeDisplaysKeepTheTimecodeMarkerForASequenceNumber()
        {
            var session = Server.SharedSession;

            ValueEventArgs timecode = new TimecodeValueEventArgs { SequenceNo = -2 };
            ValueEventArgs other = new IntValueEventArgs(1) { SequenceNo = -2 };
            Server.Service.BatchSpecificReturnProxyDisplay(Server.SharedSubscriber, 41, ref timecode);
            Server.Service.BatchSpecificReturnProxyDisplay(Server.SharedSubscriber, 42, ref other);

            Assert.Equal(-2, session.TakeDisplay(41).SequenceNo);
            Assert.True(session.TakeDisplay(42).SequenceNo >= 0);
        }

        [Fact]
        public void AMessageToAllReachesEverySubscriber()
        {
            var first = Server.SharedSession;
            using (var second = new Session())
            {
                second.Connect(out _);

                Server.Service.AllReturnMessage("console restarting");

                Assert.True(first.Callback.Messages.TryTake(out var one, TimeSpan.FromSeconds(10)));
                Assert.True(second.Callback.Messages.TryTake(out var two, TimeSpan.FromSeconds(10)));
                Assert.Equal("console restarting", one);
                Assert.Equal("console restarting", two);
            }
        }

        [Fact]
        public void ADisconnectingClientIsRemovedFromTheAssigner()
        {
            using (var session = new Session())
            {
                var subscriber = session.Connect(out int clientId);

                var reply = session.Send(ServerConnectionCommand.Disconnect, clientId);

                Assert.Equal(ServerConnectionStatus.Disconnected, reply.ServerStatus);
                Assert.Equal(-1, reply.ClientId);
                Assert.True(SpinUntil(() => Server.Assigner.Removed.TryTake(out int removed) && removed == clientId));
                Assert.False(subscriber.Active);
                Assert.Equal(-1, session.Channel.CreateProxyControl(clientId, 1, new FunctionId()));
            }
        }

        [Fact]
        public void AClientWhoseSubscriberCannotBeMadeIsNotToldItIsConnected()
        {
            using (var session = new Session())
            {
                var reply = session.Send(ServerConnectionCommand.Connect, index: RecordingAssigner.RefusedIndex);

                Assert.Equal(ServerConnectionStatus.InvalidOrError, reply.ServerStatus);
                Assert.StartsWith("Exception during server update", reply.ServerMessage);
            }
        }

        [Fact]
        public void AnUpdateMovesAKnownSubscribersSurfaceAndFailsForAnUnknownOne()
        {
            var session = Server.SharedSession;
            int clientId = Server.SharedReply.ClientId;

            var reply = session.Send(ServerConnectionCommand.UpdateSurfaceId, clientId, 4);
            Assert.Equal(ServerConnectionStatus.ConnectedSuccessfully, reply.ServerStatus);
            Assert.Equal(new SurfaceId(ConnectivityMode.RemoteSurface, 4), Server.SharedSubscriber.SurfaceId);

            reply = session.Send(ServerConnectionCommand.UpdateSurfaceId, -7, 4);
            Assert.Equal(ServerConnectionStatus.InvalidOrError, reply.ServerStatus);
            Assert.StartsWith("Error during update from server", reply.ServerMessage);
        }

        [Fact]
        public void TheServerAnswersWithItsOwnTickCount()
        {
            var session = Server.SharedSession;
            var before = (long)EnvironmentEx.TickCount64;

            var ticks = session.Channel.GetServerTicks(12345);

            Assert.InRange(ticks, before, (long)EnvironmentEx.TickCount64);
        }

        internal static bool SpinUntil(Func<bool> condition) => System.Threading.SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10));
    }

    [Collection("Console")]
    public class AssignerServiceCommandTests
    {
        [Fact]
        public void TheDiagnosticCommandsShowTheDisplaySwitchAndRefuseTooShortATimeout()
        {
            var unused = Server.Service;
            var oldIn = Console.In;
            var oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader("ASSigner.SERVice.Allow\nASSigner.SERVice.Timeout 2\n"));
                Console.SetOut(output);
                Singleton<Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }

            Assert.Contains("Allow display is set to True", output.ToString());
            Assert.Contains("Timeout is too short", output.ToString());
        }
    }
}
