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

        public readonly BlockingCollection<SubjectCollection> QuerySessions = new BlockingCollection<SubjectCollection>();
        public readonly BlockingCollection<int> RoutingSessions = new BlockingCollection<int>();
        public readonly BlockingCollection<int> Made = new BlockingCollection<int>();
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
    /// The auto-route query service as the routing server offers it, one instance per client
    /// session: it takes the sessions of the subjects a scenario names and sends their auto-routes
    /// back through the client's callback.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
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

        public string GetSubjectName(Subject subject) => AutoRouteScenario.For(subject)?.Name;
    }

    /// <summary>
    /// The auto-routing service, one instance per client session: it records the session's
    /// subject and the routes it is asked to make.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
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
    /// The auto-route key of a routing context, as a console builds it with AutoRoutingProvider:
    /// the context function takes the subject a routing screen chose, the key finds the subject's
    /// auto-routes through the routing server's services (offered here as the audio server's, over
    /// net.tcp on this machine) and makes them when pressed.
    /// </summary>
    [Collection("Remote services")]
    public class AutoRoutingTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(40);
        private static readonly string[] NoAutoRoute = { "None", "No auto-route" };

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static readonly Lazy<bool> s_services = new Lazy<bool>(() =>
        {
            Assert.True(DiscoverableNetworkDatabase.KnowsThisMachine());
            IDescribesService query = new ServiceDescriptor<TestAutoRouteQueryService, IAutoRouteQueryService>();
            IDescribesService routing = new ServiceDescriptor<TestAutoRoutingService, IAutoRoutingService>();
            query.BuildAndOpenManagedService();
            routing.BuildAndOpenManagedService();
            AudioServerPeerInformation.Offer(RemoteServiceTests.OpenedTcpService<IAutoRouteQueryService>(), RemoteServiceTests.OpenedTcpService<IAutoRoutingService>());
            return true;
        });

        private static int s_next;

        /// <summary>
        /// A routing context's key and context function, with a control on each.
        /// </summary>
        private sealed class Context
        {
            public readonly EventAssignerControl Key;
            public readonly EventAssignerControl Selection;
            public readonly BlockingCollection<PrepareEventArgs> KeyPrepares = new BlockingCollection<PrepareEventArgs>();
            public readonly BlockingCollection<ValueEventArgs> SelectionDisplays = new BlockingCollection<ValueEventArgs>();

            public Context()
            {
                var assigner = s_assigner.Value;
                var stem = "AutoRoutingTests.Context" + System.Threading.Interlocked.Increment(ref s_next);
                new AutoRoutingProvider(stem);
                Key = new EventAssignerControl(stem + ".Key", AssignerRegularity.PerConsole, 0, 0);
                Selection = new EventAssignerControl(stem + ".Selection", AssignerRegularity.PerConsole, 0, 0);
                Key.PrepareChanged += (s, e) => KeyPrepares.Add(e);
                Selection.DisplayChanged += (s, e) => SelectionDisplays.Add(e);
                assigner.AssignByName(Key, stem + ".AutoRoute", AssignerRegularity.PerConsole, 0, 0);
                assigner.AssignByName(Selection, stem + ".AutoRoutingContext", AssignerRegularity.PerConsole, 0, 0);
            }

            /// <summary>
            /// Sends the selection until the key takes it: the key drops what arrives before it has
            /// connected to the services.
            /// </summary>
            public void Choose(RoutingConfigValueEventArgs selection, Func<bool> taken)
            {
                Assert.True(DiscoverableNetworkDatabase.WaitFor(() =>
                {
                    Selection.Send(selection);
                    return taken();
                }, Timeout));
            }

            public bool KeyShows(string[] legends, InputValidity validity, TimeSpan timeout)
            {
                var waited = Stopwatch.StartNew();
                while (waited.Elapsed < timeout && KeyPrepares.TryTake(out var prepare, timeout - waited.Elapsed))
                {
                    if (prepare.InputValid == validity && prepare.Legends != null && prepare.Legends.SequenceEqual(legends))
                    {
                        return true;
                    }
                }

                return false;
            }

            public void Press()
            {
                Key.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            }
        }

        private static Context EnabledContext(AutoRouteScenario scenario, RoutingConfigValueEventArgs selection)
        {
            Assert.True(s_services.Value);
            var context = new Context();
            context.Choose(selection, () => scenario.QuerySessions.TryTake(out _, 1000));
            Assert.True(context.KeyShows(new[] { "AuRt", "Auto-route Ins Insert A" }, InputValidity.InputValid, Timeout));
            return context;
        }

        [Fact]
        public void AChosenSubjectsAutoRoutesAreOfferedOnTheKeyUnderItsNameAndMadeWhenItIsPressed()
        {
            var scenario = new AutoRouteScenario { Name = "Insert Insert A", RouteCount = 2 };

            var selection = new RoutingConfigValueEventArgs { Subjects = scenario.Subjects };

            var context = EnabledContext(scenario, selection);
            context.Press();

            Assert.True(scenario.RoutingSessions.TryTake(out _, Timeout));
            Assert.True(scenario.Made.TryTake(out var made, Timeout));
            Assert.Equal(2, made);
            Assert.True(context.SelectionDisplays.TryTake(out var shown, Timeout));
            Assert.NotSame(selection.Subjects, ((RoutingConfigValueEventArgs)shown).Subjects);
            Assert.Equal(selection.Subjects.ToArray(), ((RoutingConfigValueEventArgs)shown).Subjects.ToArray());
        }

        [Fact]
        public void RefreshedAutoRoutesReplaceTheOfferedOnesAndRemovedOnesLeaveTheKeyWithoutAnAutoRoute()
        {
            var scenario = new AutoRouteScenario { Name = "Insert Insert A", RouteCount = 2 };
            var context = EnabledContext(scenario, new RoutingConfigValueEventArgs { Subjects = scenario.Subjects });

            scenario.QueryCallback.HandleRefreshedResults(new[] { new SubjectAndAutoRoutes(scenario.Subject, scenario.Routes(3)) });
            Assert.True(context.KeyShows(new[] { "AuRt", "Auto-route Ins Insert A" }, InputValidity.InputValid, Timeout));
            context.Press();
            Assert.True(scenario.Made.TryTake(out var made, Timeout));
            scenario.QueryCallback.HandleRemovedResults(new[] { new SubjectAndAutoRoutes(scenario.Subject, scenario.Routes(3)) });

            Assert.Equal(3, made);
            Assert.True(context.KeyShows(NoAutoRoute, InputValidity.InputInvalid, Timeout));
        }

        [Fact]
        public void AnIncompleteSelectionLeavesTheKeyWithoutAnAutoRoute()
        {
            var context = new Context();

            context.Choose(RoutingConfigValueEventArgs.Default, () => context.KeyShows(NoAutoRoute, InputValidity.InputInvalid, TimeSpan.FromSeconds(1)));
        }

        [Fact]
        public void ASubjectTheQueryServiceRefusesLeavesTheKeyWithoutAnAutoRoute()
        {
            Assert.True(s_services.Value);
            var scenario = new AutoRouteScenario { Name = "Refused", Accept = false };
            var context = new Context();

            context.Choose(new RoutingConfigValueEventArgs { Subjects = scenario.Subjects }, () => scenario.QuerySessions.TryTake(out _, 1000));

            Assert.True(context.KeyShows(NoAutoRoute, InputValidity.InputInvalid, Timeout));
        }

        [Fact]
        public void TheContextFunctionTakesOnlyRoutingConfigurations()
        {
            var context = new Context();

            Assert.Throws<ArgumentException>(() => context.Selection.Send(new IntValueEventArgs(1)));
        }
    }
}
