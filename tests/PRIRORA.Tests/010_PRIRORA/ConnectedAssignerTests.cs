using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.AssignerService;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AssignerNetworked
{
    /// <summary>
    /// The console's assigner: owns the local controls and functions of the audio server and
    /// serves them to subscribers over its assigner service (net.tcp). It has a client for the
    /// front panel's service, which no machine provides here, so that client never connects.
    /// </summary>
    public sealed class ConsoleAssigner : ConnectedAssigner
    {
        private ConsoleAssigner(HostNetworkInfo netInfo)
            : base(ServerLocation.AudioServer, ComponentType.AudioServer, netInfo, 100, 100, startServer: true, serverHasTcpEndpoint: true, createSyncContextForServer: false,
                   clientInfo: new[] { new ClientCreationInfo { ServerLocation = ServerLocation.FrontPanel, ServerNetworkComponentType = NetworkComponentType.LiveFrontPanel } })
        {
        }

        private sealed class LoopbackProvider : IHostNetworkInfoProvider
        {
            public string RegisterForIpAddressChanges(EventHandler<IpAddressChangeEventArgs> args) => "127.0.0.1";
        }

        private static readonly Lazy<ConsoleAssigner> s_instance = new Lazy<ConsoleAssigner>(() =>
        {
            if (Singleton<HostNetworkInfo>.Instance.GetMainIpAddress() == null)
            {
                Singleton<HostNetworkInfo>.Instance.InitialiseFromHostProvider(new LoopbackProvider());
            }
            var before = NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList().ToList();
            ConsoleAssigner assigner;
            lock (typeof(Assigner))
            {
                // One assigner per process: the constructor asserts that none exists yet.
                assigner = new ConsoleAssigner(Singleton<HostNetworkInfo>.Instance);
            }
            assigner.OpenService();
            var ours = NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList().Except(before)
                                 .Single(s => s.ServiceTypeName == typeof(IAssignerService).ToString() && s.ProvidesTcpIpEndpoint() && s.ServiceAvailable);
            assigner.Address = new Uri(ours.BaseAddresses.Single());
            return assigner;
        });

        public static ConsoleAssigner Instance => s_instance.Value;

        public Uri Address { get; private set; }

        private static int s_next;

        public static string Unique(string name) => name + ".010." + System.Threading.Interlocked.Increment(ref s_next);
    }

    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class SurfaceCallback : KeepAliveService, IAssignerServiceCallback
    {
        public readonly BlockingCollection<AssignerBatchElem> Returned = new BlockingCollection<AssignerBatchElem>();

        public int AssignerServiceCallbackVersion() => 4;
        public void ReturnMessage(string mess) { }
        public void ReturnProxyDisplayMessage(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, int functionHandle, MsgEventArgs e) { }
        public void ReturnProxyAllDisplayMessage(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, int functionHandle, MsgEventArgs e) { }
        public void ReturnBatch(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation, AssignerBatchSend batch)
        {
            foreach (var elem in batch.Batch)
            {
                Returned.Add(elem);
            }
        }
        public void PleaseResynchronise(int serverInstanceId, ServerLocation clientsIdeaOfServerLocation) { }

        /// <summary>
        /// Takes returned elements until one of the given kind matches.
        /// </summary>
        public T Take<T>(Func<T, bool> match) where T : AssignerBatchElem
        {
            while (Returned.TryTake(out var elem, TimeSpan.FromSeconds(10)))
            {
                if (elem is T t && match(t))
                {
                    return t;
                }
            }
            throw new TimeoutException("nothing matching came back from the assigner");
        }
    }

    /// <summary>
    /// A remote surface subscribed to the console's assigner service: one session for all tests
    /// (Mono's net.tcp listener now and then misses a new connection).
    /// </summary>
    public static class Surface
    {
        private static readonly Lazy<Tuple<IAssignerService, int>> s_session = new Lazy<Tuple<IAssignerService, int>>(() =>
        {
            var factory = new DuplexChannelFactory<IAssignerService>(new InstanceContext(Callback), DefaultBindings.MakeLargeMessageTcpBinding(),
                                                                     new EndpointAddress(ConsoleAssigner.Instance.Address));
            factory.Endpoint.EndpointBehaviors.Add(new ProtoBuf.ServiceModel.ProtoEndpointBehavior());
            var channel = factory.CreateChannel();
            var reply = channel.UpdateSubscription(new ClientSubscriptionRequestArgs
            {
                Command = ServerConnectionCommand.Connect,
                ServerLocationFromClient = ServerLocation.AudioServer,
                ClientDetails = new EndpointConnectionData(ComponentType.MeterBridge, "bridge-host") { InstanceId = 0, Index = 1, ConnectivityMode = "RemoteSurface" },
            });
            return Tuple.Create(channel, reply.ClientId);
        });

        public static readonly SurfaceCallback Callback = new SurfaceCallback();

        public static IAssignerService Channel => s_session.Value.Item1;

        public static int ClientId => s_session.Value.Item2;

        /// <summary>
        /// Creates a proxy control on the console for the function, as the surface does when it
        /// assigns one of its controls to a console function; returns the control handle.
        /// </summary>
        public static int CreateProxyControl(int functionHandle, FunctionId functionId)
        {
            int handle = -1;
            // The subscriber is added on the service's side just after the reply; wait for it.
            for (int i = 0; i < 50 && handle < 0; i++)
            {
                handle = Channel.CreateProxyControl(ClientId, functionHandle, functionId);
                if (handle < 0)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }
            return handle;
        }
    }

    /// <summary>
    /// The scenarios run in a domain of their own: a process has one assigner, and other parts'
    /// tests make theirs (a local one) in the test domain.
    /// </summary>
    public sealed class ConsoleScenarios : MarshalByRefObject
    {
        private static ConsoleAssigner Console => ConsoleAssigner.Instance;

        private static readonly Lazy<ConsoleScenarios> s_remote = new Lazy<ConsoleScenarios>(() =>
        {
            var domain = AppDomain.CreateDomain("010 console assigner", null, AppDomain.CurrentDomain.SetupInformation);
            return (ConsoleScenarios)domain.CreateInstanceAndUnwrap(typeof(ConsoleScenarios).Assembly.FullName, typeof(ConsoleScenarios).FullName);
        });

        public static ConsoleScenarios Remote => s_remote.Value;

        /// <summary>
        /// Runs in the scenarios' domain: its assigner must exist before any function is made.
        /// </summary>
        public ConsoleScenarios()
        {
            GC.KeepAlive(ConsoleAssigner.Instance);
        }

        public override object InitializeLifetimeService() => null;

        public bool AssignLocalControlToLocalFunctionAndPress(out LedStatus shown)
        {
            var function = new ToggleSwitchFunction(ConsoleAssigner.Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0);
            var control = new EventAssignerControl(ConsoleAssigner.Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            var displays = new List<ValueEventArgs>();
            control.DisplayChanged += (s, e) => displays.Add(e);

            Console.AssignById(control, function.Id);
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

            shown = ((LedValueEventArgs)displays.Last()).LedStatus;
            return control.FunctionAssigned;
        }

        /// <summary>
        /// Assigns a new local control to a function at the location; says whether it got assigned.
        /// </summary>
        public bool AssignLocalControlToFunctionAt(AssignerFunctionLocation location)
        {
            var control = new EventAssignerControl(ConsoleAssigner.Unique("Button"), AssignerRegularity.PerConsole, 0, 0);
            var remote = new NetworkFunctionId(new FunctionId(ConsoleAssigner.Unique("Remote"), AssignerRegularity.PerConsole, 0, 0), null, null, null, null, location);

            Console.AssignById(control, remote);

            return control.FunctionAssigned;
        }

        public bool HasClients => Console.HasClients;

        public ServerLocation[] ClientsNotConnectedAfter(int milliseconds) => Console.WaitForAssignerClientsToConnect(milliseconds).ToArray();

        private static SendProxyInputBatchElem Input(int controlHandle, int value)
        {
            var input = SendProxyInputBatchElem.MemoryPool.Get();
            input.ControlHandle = controlHandle;
            input.Value = new IntValueEventArgs(value);
            return input;
        }

        /// <summary>
        /// The surface makes a proxy control for a console function (initially 3) and sends it 7;
        /// gives the control handle, the value shown back and the input the function got.
        /// </summary>
        public int SurfaceWorksAConsoleFunction(out int shown, out int received)
        {
            var inputs = new BlockingCollection<int>();
            var function = new EventIntAssignerFunction(ConsoleAssigner.Unique("Level"), AssignerRegularity.PerConsole, 0, 0, inputs.Add, initialValue: 3);

            int controlHandle = Surface.CreateProxyControl(21, function.Id);
            shown = ((IntValueEventArgs)Surface.Callback.Take<ReturnProxyDisplayBatchElem>(e => e.FunctionHandle == 21).Display).IntValue;

            Surface.Channel.BatchInput(Surface.ClientId, new AssignerBatchSend(new List<AssignerBatchElem> { Input(controlHandle, 7) }));
            received = inputs.TryTake(out var value, TimeSpan.FromSeconds(10)) ? value : -1;
            return controlHandle;
        }

        /// <summary>
        /// The surface sends 9 on a handle it does not hold, then 4 on its proxy control; gives the
        /// first input the function got.
        /// </summary>
        public int SurfaceSendsOnAStrayHandleThenItsOwn()
        {
            var inputs = new BlockingCollection<int>();
            var function = new EventIntAssignerFunction(ConsoleAssigner.Unique("Level"), AssignerRegularity.PerConsole, 0, 0, inputs.Add, initialValue: 0);
            int controlHandle = Surface.CreateProxyControl(22, function.Id);

            Surface.Channel.BatchInput(Surface.ClientId, new AssignerBatchSend(new List<AssignerBatchElem> { Input(controlHandle + 5000, 9) }));
            Surface.Channel.BatchInput(Surface.ClientId, new AssignerBatchSend(new List<AssignerBatchElem> { Input(controlHandle, 4) }));

            return inputs.TryTake(out var value, TimeSpan.FromSeconds(10)) ? value : -1;
        }
    }

    [Collection("HostNetwork")]
    public class ConnectedAssignerTests
    {
        private static ConsoleScenarios Console => ConsoleScenarios.Remote;

        [Fact]
        public void ALocalControlIsAssignedToALocalFunction()
        {
            Assert.True(Console.AssignLocalControlToLocalFunctionAndPress(out var shown));
            Assert.Equal(LedStatus.On, shown);
        }

        [Fact]
        public void AFunctionAtAServerWithNoClientIsNotAssigned()
        {
            Assert.False(Console.AssignLocalControlToFunctionAt(AssignerFunctionLocation.OverviewScreen));
        }

        [Fact]
        public void AFunctionAtAClientsServerIsReachedThroughAProxyWhileTheServerIsAway()
        {
            Assert.True(Console.AssignLocalControlToFunctionAt(AssignerFunctionLocation.FrontPanel));
            Assert.True(Console.HasClients);
            Assert.Equal(new[] { ServerLocation.FrontPanel }, Console.ClientsNotConnectedAfter(200));
        }

        [Fact]
        public void ASubscribersProxyControlShowsAConsoleFunctionAndWorksIt()
        {
            int controlHandle = Console.SurfaceWorksAConsoleFunction(out var shown, out var received);

            Assert.True(controlHandle >= 0);
            Assert.Equal(3, shown);
            Assert.Equal(7, received);
        }

        [Fact]
        public void InputForAControlHandleTheSubscriberDoesNotHoldIsDropped()
        {
            Assert.Equal(4, Console.SurfaceSendsOnAStrayHandleThenItsOwn());
        }
    }
}
