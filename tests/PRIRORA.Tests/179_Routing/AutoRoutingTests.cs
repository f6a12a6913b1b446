using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.NetworkClient;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Tests.NetworkDatabase;
using PRIRORA.Tests.RemotingFramework;
using Xunit;

namespace PRIRORA.Tests.Routing.NetworkClient
{
    /// <summary>
    /// What the routing server offers for one subject (its name, its auto-routes, whether it takes
    /// a session), and what the clients asked of it.
    /// </summary>
    public sealed class AutoRouteScenario
    {
        private static readonly ConcurrentDictionary<string, AutoRouteScenario> s_scenarios = new ConcurrentDictionary<string, AutoRouteScenario>();
        private static int s_next;

        public readonly AddressedSubject Subject = new AddressedSubject("AutoRoutingTests.Subject." + System.Threading.Interlocked.Increment(ref s_next));
        public string Name;
        public int RouteCount;
        public bool Accept = true;
        public TimeSpan NameDelay = TimeSpan.Zero;

        public readonly BlockingCollection<SubjectCollection> QuerySessions = new BlockingCollection<SubjectCollection>();
        public readonly BlockingCollection<int> RoutingSessions = new BlockingCollection<int>();
        public readonly BlockingCollection<int> Made = new BlockingCollection<int>();
        public readonly BlockingCollection<Subject> NameLookups = new BlockingCollection<Subject>();
        public IAutoRouteQueryServiceCallback QueryCallback;

        public AutoRouteScenario()
        {
            s_scenarios[Subject.AddressString] = this;
        }

        public SubjectCollection Subjects => new SubjectCollection(Subject, IoStyle.Destination);

        public AutoRoute[] Routes(int count) => Enumerable.Range(0, count).Select(i => new AutoRoute()).ToArray();

        public static AutoRouteScenario For(Subject subject)
        {
            return subject is AddressedSubject addressed && s_scenarios.TryGetValue(addressed.AddressString, out var scenario) ? scenario : null;
        }
    }

    /// <summary>
    /// The auto-route query service as the routing server offers it: it takes the sessions of the
    /// subjects a scenario names and sends their auto-routes back through the client's callback.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class TestAutoRouteQueryService : ServiceWithCallback<IAutoRouteQueryServiceCallback>, IAutoRouteQueryService
    {
        public TestAutoRouteQueryService() : base("TestAutoRouteQueryService", new TraceSource("TestAutoRouteQueryService"))
        {
        }

        public bool StartSession(SubjectCollection subjects)
        {
            var scenario = AutoRouteScenario.For(subjects.First());
            if (scenario == null)
            {
                return false;
            }

            var callback = OperationContext.Current.GetCallbackChannel<IAutoRouteQueryServiceCallback>();
            scenario.QueryCallback = callback;
            scenario.QuerySessions.Add(subjects);
            if (!scenario.Accept)
            {
                return false;
            }

            var results = new[] { new SubjectAndAutoRoutes(subjects.First(), scenario.Routes(scenario.RouteCount)) };
            Task.Run(() => callback.HandleQueryResults(subjects, results));
            return true;
        }

        public string GetSubjectName(Subject subject)
        {
            var scenario = AutoRouteScenario.For(subject);
            if (scenario == null)
            {
                return null;
            }

            scenario.NameLookups.Add(subject);
            System.Threading.Thread.Sleep(scenario.NameDelay);
            return scenario.Name;
        }
    }

    /// <summary>
    /// The auto-routing service: it records the subject of the session last started and the routes
    /// it is asked to make.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class TestAutoRoutingService : ServiceWithCallback<IRoutingServiceCallback>, IAutoRoutingService
    {
        private AutoRouteScenario m_scenario;

        public TestAutoRoutingService() : base("TestAutoRoutingService", new TraceSource("TestAutoRoutingService"))
        {
        }

        public bool StartSession(SubjectCollection subjects, int sessionId)
        {
            m_scenario = AutoRouteScenario.For(subjects.First());
            m_scenario?.RoutingSessions.Add(sessionId);
            return m_scenario != null;
        }

        public void MakeAutoRoute(AutoRoute[] autoRoutes, int sessionId)
        {
            m_scenario?.Made.Add(autoRoutes.Length);
        }
    }

    /// <summary>
    /// The auto-route key of a routing context, as the program builds it with AutoRoutingProvider:
    /// the context function takes the subject a routing screen chose, the key finds the subject's
    /// auto-routes through the routing server's services (offered here as the audio server's, over
    /// net.tcp on this machine) and makes them when pressed. The tests share one routing context:
    /// each duplex connection to the services holds threads for as long as the process runs.
    /// </summary>
    [Collection("Remote services")]
    public class AutoRoutingTests : IClassFixture<AutoRoutingTests.ServicesClosedAtTheEnd>
    {
        /// <summary>
        /// Closes the services once the tests are done, so that the context's connections are down
        /// before later tests move this machine's address: a connection still up asks its service
        /// to unsubscribe then, and under Mono that call waits out its time-out.
        /// </summary>
        public sealed class ServicesClosedAtTheEnd : IDisposable
        {
            public void Dispose()
            {
                var contracts = new[] { typeof(IAutoRouteQueryService).ToString(), typeof(IAutoRoutingService).ToString() };
                AudioServerPeerInformation.Withdraw(contracts);
                foreach (var service in NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList().Where(service => contracts.Contains(service.ServiceTypeName)))
                {
                    service.CloseService();
                }
            }
        }

        public AutoRoutingTests(ServicesClosedAtTheEnd services)
        {
        }

        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(40);
        private static readonly string[] NoAutoRoute = { "None", "No auto-route" };

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Context> s_context = new Lazy<Context>(() =>
        {
            Assert.True(DiscoverableNetworkDatabase.KnowsThisMachine());
            IDescribesService query = new ServiceDescriptor<TestAutoRouteQueryService, IAutoRouteQueryService>();
            IDescribesService routing = new ServiceDescriptor<TestAutoRoutingService, IAutoRoutingService>();
            query.BuildAndOpenManagedService();
            routing.BuildAndOpenManagedService();
            AudioServerPeerInformation.Offer(RemoteServiceTests.OpenedTcpService<IAutoRouteQueryService>(), RemoteServiceTests.OpenedTcpService<IAutoRoutingService>());

            var context = new Context();
            var first = new AutoRouteScenario { Name = "First", RouteCount = 1 };
            // The key drops what arrives before it has connected to the services.
            Assert.True(DiscoverableNetworkDatabase.WaitFor(() =>
            {
                context.Selection.Send(new RoutingConfigValueEventArgs { Subjects = first.Subjects });
                return first.QuerySessions.TryTake(out _, 1000);
            }, Timeout));
            Assert.True(context.KeyShows(new[] { "AuRt", "Auto-route First" }, InputValidity.InputValid));
            return context;
        });

        /// <summary>
        /// A routing context's key and context function, with a control on each.
        /// </summary>
        private sealed class Context
        {
            public readonly EventAssignerControl Key;
            public readonly EventAssignerControl Selection;
            private readonly BlockingCollection<PrepareEventArgs> m_keyPrepares = new BlockingCollection<PrepareEventArgs>();
            private readonly BlockingCollection<ValueEventArgs> m_selectionDisplays = new BlockingCollection<ValueEventArgs>();

            public Context()
            {
                Assigner assigner;
                lock (typeof(Assigner))
                    assigner = Assigner.TheAssigner ?? new TestAssigner();
                const string stem = "AutoRoutingTests.Context";
                new AutoRoutingProvider(stem);
                Key = new EventAssignerControl(stem + ".Key", AssignerRegularity.PerConsole, 0, 0);
                Selection = new EventAssignerControl(stem + ".Selection", AssignerRegularity.PerConsole, 0, 0);
                Key.PrepareChanged += (s, e) => m_keyPrepares.Add(e);
                Selection.DisplayChanged += (s, e) => m_selectionDisplays.Add(e);
                assigner.AssignByName(Key, stem + ".AutoRoute", AssignerRegularity.PerConsole, 0, 0);
                assigner.AssignByName(Selection, stem + ".AutoRoutingContext", AssignerRegularity.PerConsole, 0, 0);
            }

            public bool KeyShows(string[] legends, InputValidity validity)
            {
                return KeyShows(legends, validity, Timeout);
            }

            public bool KeyShows(string[] legends, InputValidity validity, TimeSpan wait)
            {
                var waited = Stopwatch.StartNew();
                while (waited.Elapsed < wait && m_keyPrepares.TryTake(out var prepare, wait - waited.Elapsed))
                {
                    if (prepare.InputValid == validity && prepare.Legends != null && prepare.Legends.SequenceEqual(legends))
                    {
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Chooses the scenario's subject and waits until the key offers its auto-routes under
            /// the legend given.
            /// </summary>
            public RoutingConfigValueEventArgs Choose(AutoRouteScenario scenario, string legend)
            {
                var selection = Choose(new RoutingConfigValueEventArgs { Subjects = scenario.Subjects });
                Assert.True(KeyShows(new[] { "AuRt", legend }, InputValidity.InputValid));
                return selection;
            }

            public RoutingConfigValueEventArgs Choose(RoutingConfigValueEventArgs selection)
            {
                while (m_keyPrepares.TryTake(out _))
                {
                }

                while (m_selectionDisplays.TryTake(out _))
                {
                }

                Selection.Send(selection);
                return selection;
            }

            public RoutingConfigValueEventArgs Shown()
            {
                Assert.True(m_selectionDisplays.TryTake(out var shown, Timeout));
                return (RoutingConfigValueEventArgs)shown;
            }

            public void Press()
            {
                Key.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            }
        }

        [Fact]
        public void AChosenSubjectsAutoRoutesAreOfferedOnTheKeyUnderItsNameAndMadeWhenItIsPressed()
        {
            var context = s_context.Value;
            var scenario = new AutoRouteScenario { Name = "Insert Insert A", RouteCount = 2 };

            var selection = context.Choose(scenario, "Auto-route Ins Insert A");
            context.Press();

            Assert.True(scenario.RoutingSessions.TryTake(out _, Timeout));
            Assert.True(scenario.Made.TryTake(out var made, Timeout));
            Assert.Equal(2, made);
            var shown = context.Shown();
            Assert.NotSame(selection.Subjects, shown.Subjects);
            Assert.Equal(selection.Subjects.ToArray(), shown.Subjects.ToArray());
        }

        [Fact]
        public void RefreshedAutoRoutesReplaceTheOfferedOnesAndRemovedOnesLeaveTheKeyWithoutAnAutoRoute()
        {
            var context = s_context.Value;
            var scenario = new AutoRouteScenario { Name = "Refreshed", RouteCount = 2 };
            context.Choose(scenario, "Auto-route Refreshed");

            scenario.QueryCallback.HandleRefreshedResults(new[] { new SubjectAndAutoRoutes(scenario.Subject, scenario.Routes(3)) });
            Assert.True(context.KeyShows(new[] { "AuRt", "Auto-route Refreshed" }, InputValidity.InputValid));
            context.Press();
            Assert.True(scenario.Made.TryTake(out var made, Timeout));
            scenario.QueryCallback.HandleRemovedResults(new[] { new SubjectAndAutoRoutes(scenario.Subject, scenario.Routes(3)) });

            Assert.Equal(3, made);
            Assert.True(context.KeyShows(NoAutoRoute, InputValidity.InputInvalid));
        }

        [Fact]
        public void AutoRoutesRemovedWhileTheirNameIsLookedUpLeaveTheKeyWithoutAnAutoRoute()
        {
            var context = s_context.Value;
            var scenario = new AutoRouteScenario { Name = "Slow", RouteCount = 1 };
            context.Choose(scenario, "Auto-route Slow");
            while (scenario.NameLookups.TryTake(out _))
            {
            }

            scenario.NameDelay = TimeSpan.FromSeconds(2);
            scenario.QueryCallback.HandleRefreshedResults(new[] { new SubjectAndAutoRoutes(scenario.Subject, scenario.Routes(2)) });
            Assert.True(scenario.NameLookups.TryTake(out _, Timeout));
            scenario.QueryCallback.HandleRemovedResults(new[] { new SubjectAndAutoRoutes(scenario.Subject, scenario.Routes(2)) });

            Assert.True(context.KeyShows(NoAutoRoute, InputValidity.InputInvalid));
            Assert.False(context.KeyShows(new[] { "AuRt", "Auto-route Slow" }, InputValidity.InputValid, TimeSpan.FromSeconds(4)));
        }

        [Fact]
        public void AnIncompleteSelectionLeavesTheKeyWithoutAnAutoRoute()
        {
            var context = s_context.Value;
            context.Choose(new AutoRouteScenario { Name = "Complete", RouteCount = 1 }, "Auto-route Complete");

            context.Choose(RoutingConfigValueEventArgs.Default);

            Assert.True(context.KeyShows(NoAutoRoute, InputValidity.InputInvalid));
        }

        [Fact]
        public void ASubjectTheQueryServiceRefusesLeavesTheKeyWithoutAnAutoRoute()
        {
            var context = s_context.Value;
            context.Choose(new AutoRouteScenario { Name = "Accepted", RouteCount = 1 }, "Auto-route Accepted");
            var refused = new AutoRouteScenario { Name = "Refused", Accept = false };

            context.Choose(new RoutingConfigValueEventArgs { Subjects = refused.Subjects });

            Assert.True(refused.QuerySessions.TryTake(out _, Timeout));
            Assert.True(context.KeyShows(NoAutoRoute, InputValidity.InputInvalid));
        }

        [Fact]
        public void TheContextFunctionTakesOnlyRoutingConfigurations()
        {
            var context = s_context.Value;

            Assert.Throws<ArgumentException>(() => context.Selection.Send(new IntValueEventArgs(1)));
        }
    }
}
