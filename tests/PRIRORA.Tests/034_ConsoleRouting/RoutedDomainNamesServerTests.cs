using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ConsoleRouting
{
    /// <summary>
    /// The routed domain names server on a DSP destination registered in the DSP I/O registry: routes the
    /// routing engine makes into it reach the destination's name function through the DSP signal router's
    /// monitor, which the route names refresher takes from the device environment. The environment holds the
    /// router as the program's does; the engine, which its constructor reads, is not made.
    /// </summary>
    [Collection("Routing engine")]
    public class RoutedDomainNamesServerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>A one-leg DSP input (the engine's would be a card output or a channel input).</summary>
        private sealed class TestDest : IDspDest
        {
            public TestDest(string routeName)
            {
                RouteName = routeName;
            }

            public int Index => 1;

            public RoutingPoint RoutingPoint => RoutingPoint.Destination;

            public string RouteName { get; }

            public ILabelsFormat FormatLabeller => null;

            public int NumLegs() => 1;

            public event EventHandler<LegsConfigChangeEventArgs> NumLegsChanged { add { } remove { } }

            public bool MakeInputRoute(int inputSlot, int leg = 0) => true;

            public bool ClearInputRoute(int leg = 0) => true;
        }

        private sealed class Context : RoutedDomainNamesServer.IContext
        {
            public FunctionId BuildFunctionId(string functionName, int index)
            {
                return new FunctionId(functionName + ".034EJ", AssignerRegularity.PerConsole, 0, index);
            }

            public IEnumerable<RoutedDomainNamesServer> Slaves => Enumerable.Empty<RoutedDomainNamesServer>();
        }

        private sealed class Block : RoutedOfflineStatusServer.IRoutedOfflineStatusProcessingBlock
        {
            public readonly List<RoutedOfflineStatusServer> SlaveServers = new List<RoutedOfflineStatusServer>();
            public readonly string Name;

            public Block(string name)
            {
                Name = name;
            }

            public IEnumerable<RoutedOfflineStatusServer> Slaves => SlaveServers;

            public FunctionId BuildFunctionId(string functionName)
            {
                return new FunctionId(functionName + "." + Name, AssignerRegularity.PerConsole, 0, 0);
            }

            public string DebugMessage() => Name;
        }

        /// <summary>A source and a destination I/O on a sub host of the routing fixture's desk.</summary>
        private sealed class Ends : IDisposable
        {
            private readonly List<IHandlesDspRouteNameChanges> handlersBefore;
            private readonly DeviceEnvironment environmentBefore;

            public readonly SubHost SubHost;
            public readonly Io SourceIo;
            public readonly Component Source;
            public readonly Component Dest;
            public readonly TestDest DspDest;

            public Ends(ushort subHostIndex, string destName)
            {
                lock (typeof(Assigner))
                {
                    if (Assigner.TheAssigner == null) new TestAssigner();
                }

                // The device environment the program composes holds the DSP signal router, which follows
                // the routing engine's router.
                RoutingFixture.Router.RouteStreamer.ToString();
                environmentBefore = DeviceEnvironment.Instance;
                var environment = (DeviceEnvironment)FormatterServices.GetUninitializedObject(typeof(DeviceEnvironment));
                var services = new Container();
                services.Register<DspSignalRouter>(DspSignalRouter.Instance);
                services.Register<DspIoRegistry>(DspIoRegistry.Instance);
                typeof(DeviceEnvironment).GetField("services", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(environment, services);
                EnvironmentField.SetValue(null, environment);
                handlersBefore = Handlers.ToList();

                SubHost = new SubHost(RoutingFixture.Desk, subHostIndex, "Rack " + subHostIndex);
                var slot = new Slot(SubHost, 1, "1");
                SourceIo = new Io(slot, 1, IoStyle.Source, "Vocal", Signals.Audio, 1);
                var destIo = new Io(slot, 2, IoStyle.Destination, "Ch", Signals.Audio, 1);
                Source = new Component(SourceIo, 1, "1", Signals.Audio, 1);
                Dest = new Component(destIo, 1, "1", Signals.Audio, 1);
                NetManager.Instance.Domains.Register(SubHost);
                DspDest = new TestDest(destName);
                Assert.True(DspIoRegistry.Instance.Dests.Register(DspDest, destIo));
            }

            private static FieldInfo EnvironmentField =>
                typeof(DeviceEnvironment).GetField("theInstance", BindingFlags.NonPublic | BindingFlags.Static);

            private static List<IHandlesDspRouteNameChanges> Handlers =>
                (List<IHandlesDspRouteNameChanges>)typeof(DspRouteNamesChangeNotifier)
                    .GetField("s_dspRouteNameChangesHandlers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

            public void Dispose()
            {
                RoutingFixture.Router.RoutingServer.UnmakeRoutes(Source.Address, Dest.Address, "test");
                List<IHandlesDspRouteNameChanges> handlers = Handlers;
                lock (handlers)
                {
                    handlers.RemoveAll(handler => !handlersBefore.Contains(handler));
                }
                DspIoRegistry.Instance.Dests.Deregister(DspDest);
                NetManager.Instance.Domains.Deregister(SubHost.Address).ToArray();
                EnvironmentField.SetValue(null, environmentBefore);
            }
        }

        private static FunctionId NameFunctionId(TestDest dest)
        {
            return new Context().BuildFunctionId(dest.RouteName + RoutedDomainNamesServer.FunctionNameSuffix, 0);
        }

        private static List<string> DisplayedNames(TestDest dest)
        {
            AssignableFunction function = ((IAssignerInternals)Assigner.TheAssigner).FindFunctionLocally(NameFunctionId(dest));
            return ((StringListValueEventArgs)function.LastDisplayedValue).StringListValue;
        }

        private static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Thread.Sleep(50);
            }
            return condition();
        }

        [Fact]
        public void A_routes_source_name_reaches_the_dests_name_function()
        {
            using (var ends = new Ends(0x3E1, "EJ Input 1"))
            {
                var server = new RoutedDomainNamesServer(new Context(), new NamedRoutePoint[0],
                    new[] { NamedRoutePoint.BuildFromRoutable(ends.DspDest) });
                server.RegisterRoutingDest(ends.DspDest);

                Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(ends.Source, ends.Dest));

                Assert.Equal(new[] { "Desk Rack 993 1 Vocal" }, DisplayedNames(ends.DspDest));
            }
        }

        [Fact]
        public void Renaming_the_routed_source_renames_the_dests_route_name()
        {
            using (var ends = new Ends(0x3E2, "EJ Input 2"))
            {
                var server = new RoutedDomainNamesServer(new Context(), new NamedRoutePoint[0],
                    new[] { NamedRoutePoint.BuildFromRoutable(ends.DspDest) });
                server.RegisterRoutingDest(ends.DspDest);
                Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(ends.Source, ends.Dest));

                ends.SourceIo.Name = "Guitar";

                Assert.True(WaitFor(() => DisplayedNames(ends.DspDest).SequenceEqual(new[] { "Desk Rack 994 1 Guitar" })),
                    string.Join(", ", DisplayedNames(ends.DspDest)));
            }
        }

        [Fact]
        public void The_source_name_function_shows_the_source_routed_to_its_leg_and_no_route_once_unrouted()
        {
            using (var ends = new Ends(0x3E4, "EJ Input 4"))
            {
                var function = new SourceNameAssignerFunction("EJ Source Name.034EJ", AssignerRegularity.PerConsole, 0, 4, ends.DspDest, 1);

                Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(ends.Source, ends.Dest));
                Assert.Equal("Desk Rack 996 1 Vocal", ((TextValueEventArgs)function.LastDisplayedValue).TxtValue);

                RoutingFixture.Router.RoutingServer.UnmakeRoutes(ends.Source.Address, ends.Dest.Address, "test");
                Assert.Equal("No Route", ((TextValueEventArgs)function.LastDisplayedValue).TxtValue);
            }
        }

        [Fact]
        public void The_offline_status_server_shows_the_routed_hosts_status_on_the_master_and_on_the_slave_of_its_leg()
        {
            using (var ends = new Ends(0x3E5, "EJ Input 5"))
            {
                var points = new[] { NamedRoutePoint.BuildFromRoutable(ends.DspDest) };
                var masterBlock = new Block("034EJ.Master");
                var slaveBlock = new Block("034EJ.Slave");
                masterBlock.SlaveServers.Add(new RoutedOfflineStatusServer(slaveBlock, points));
                new RoutedOfflineStatusServer(masterBlock, points).RegisterRoutingDest(ends.DspDest);

                Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(ends.Source, ends.Dest));

                foreach (Block block in new[] { masterBlock, slaveBlock })
                {
                    AssignableFunction function = ((IAssignerInternals)Assigner.TheAssigner).FindFunctionLocally(
                        block.BuildFunctionId("EJ Input 5 Routed Offline Status"));
                    Assert.Equal(new[] { false }, ((BoolListValueEventArgs)function.LastDisplayedValue).BoolListValue);
                }
            }
        }

        [Fact]
        public void The_source_name_labeller_tells_of_the_source_routed_into_its_dest_and_of_its_unrouting()
        {
            using (var ends = new Ends(0x3E6, "EJ Input 6"))
            {
                var labeller = new RoutedSourceNameLabeller(ends.DspDest);
                var names = new List<string>();
                labeller.RoutedSourceNameChanged += (sender, e) => names.Add(labeller.GetRoutedSourceName());

                Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(ends.Source, ends.Dest));
                RoutingFixture.Router.RoutingServer.UnmakeRoutes(ends.Source.Address, ends.Dest.Address, "test");

                Assert.Equal(new[] { "Desk Rack 998 1 Vocal", string.Empty }, names);
            }
        }

        [Fact]
        public void A_dest_the_server_has_no_name_function_for_is_refused()
        {
            using (var ends = new Ends(0x3E3, "EJ Input 3"))
            {
                var server = new RoutedDomainNamesServer(new Context(), new NamedRoutePoint[0],
                    new[] { new NamedRoutePoint("EJ Other", RoutingPoint.Destination) });

                Assert.Throws<ArgumentException>(() => server.RegisterRoutingDest(ends.DspDest));
            }
        }
    }
}
