using System.Linq;
using System.Reflection;
using PRIRORA.CmdInterp;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using Xunit;

namespace PRIRORA.Tests.RoutingEngine
{
    /// <summary>
    /// The ROUTER console commands, registered by the engine's console bootstrap as the program's
    /// bootstrap composition collects it, typed through the console.
    /// </summary>
    [Collection("Console")]
    public class RouterConsoleTests
    {
        [Fact]
        public void RouterCommandsAnswerOnTheConsole()
        {
            var root = (CmdLevel)typeof(Interp).GetField("myRootLevel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Singleton<Interp>.Instance);
            CmdBase oldRouter = root.RegisterProcess("ROUTER");
            RoutingFixture.Container.GetExportedValues<IServerBootstrapComponent>().ToArray();
            try
            {
                var output = InterpTests.RunLines(i => i.CmdInterpLoop(),
                    "ROUTER.Route.MAKE NoSuchHost.Local NoSuchHost.Out",
                    "ROUTER.Streaming.SignalTypeStreamers -s");
                Assert.Contains(" Failed to resolve NoSuchHost.Local and NoSuchHost.Out for ", output);
                Assert.Contains("Installed signal streamers", output);
                Assert.Contains(typeof(RecordingStreamer).FullName, output);
            }
            finally
            {
                var router = root.RegisterProcess("ROUTER");
                if (router != null && router != oldRouter)
                {
                    root.RemoveCmd(router);
                }
            }
        }

        [Fact]
        public void UnmakeIsAbortedWhenTheConsoleInputEnds()
        {
            var type = typeof(PRIRORA.RoutingEngine.Router).Assembly.GetType("PRIRORA.RoutingEngine.RouteUnmakeCommand");
            object command = System.Activator.CreateInstance(type, RoutingFixture.Router.RoutingServer);
            MethodInfo confirm = type.GetMethod("ConfirmUnmake", BindingFlags.NonPublic | BindingFlags.Instance);
            bool confirmed = true;

            // The only line typed is empty; then the input ends.
            var run = System.Threading.Tasks.Task.Run(() => InterpTests.RunLines(
                i => confirmed = (bool)confirm.Invoke(command, new object[] { new PRIRORA.RoutingEngine.Route[0] })));

            Assert.True(run.Wait(System.TimeSpan.FromSeconds(10)), "UNMAKE kept asking after the input ended");
            Assert.False(confirmed);
            Assert.Contains(" Aborting 'unmake'.", run.Result);
        }

        [Fact]
        public void MakeReportsEachRouteResultApart()
        {
            var here = (PRIRORA.SolraLor.Domains.Host)PRIRORA.SolraLor.NetManager.Instance.Domains.GetDomain(new PRIRORA.SolraLor.Address(PRIRORA.SolraLor.NetManager.Instance.LocalId));
            var slot = new PRIRORA.SolraLor.Domains.Slot(RoutingFixture.LocalSubHost(here, 1, "Local"), 11, "Pairs");
            var inputs = new PRIRORA.SolraLor.Domains.Io(slot, 1, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Source, "Inputs", PRIRORA.SolraLor.Signals.Audio, 1);
            var outputs = new PRIRORA.SolraLor.Domains.Io(slot, 2, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Destination, "Outputs", PRIRORA.SolraLor.Signals.Audio, 1);
            var in1 = new PRIRORA.SolraLor.Domains.Component(inputs, 1, "1", PRIRORA.SolraLor.Signals.Audio, 1);
            var in2 = new PRIRORA.SolraLor.Domains.Component(inputs, 2, "2", PRIRORA.SolraLor.Signals.Audio, 1);
            var out1 = new PRIRORA.SolraLor.Domains.Component(outputs, 1, "1", PRIRORA.SolraLor.Signals.Audio, 1);
            var out2 = new PRIRORA.SolraLor.Domains.Component(outputs, 2, "2", PRIRORA.SolraLor.Signals.Audio, 1);
            PRIRORA.SolraLor.NetManager.Instance.Domains.Register(slot);
            var type = typeof(PRIRORA.RoutingEngine.Router).Assembly.GetType("PRIRORA.RoutingEngine.MakeRouteCommand");
            object command = System.Activator.CreateInstance(type, RoutingFixture.Router);
            MethodInfo make = type.GetMethod("MakeRoutes", BindingFlags.NonPublic | BindingFlags.Instance);
            var routes = new PRIRORA.RoutingEngine.AddressedRoutesSpecifier(new[] { in1.Address, in2.Address }, new[] { out1.Address, out2.Address })
            {
                ClientId = PRIRORA.SolraLor.NetManager.Instance.LocalId,
            };
            try
            {
                // Two routes are made in one request; the command prints both results on one line.
                var output = InterpTests.RunLines(i => make.Invoke(command, new object[] { routes, "Pairs.Inputs", "Pairs.Outputs" }));

                Assert.Contains(" Make route between Pairs.Inputs and Pairs.Outputs; returned: Ok, Ok", output);
            }
            finally
            {
                RoutingFixture.Router.RoutingServer.UnmakeRoutes(PRIRORA.RoutingEngine.RouteDatabase.Instance.GetRoutesToOrFrom(outputs.Address), "test");
                PRIRORA.SolraLor.NetManager.Instance.Domains.Deregister(slot.Address).ToArray();
            }
        }

        [Fact]
        public void SignalTypeStreamersCountTheStreamersAtAHostsTerminals()
        {
            var registry = RoutingFixture.Container.GetExportedValue<PRIRORA.RoutingEngine.Streaming.SignalTypeStreamerRegistry>();
            var terminal = new PRIRORA.SolraLor.Connections.Terminal(RoutingFixture.DeskId, 7);
            var first = new IdleStreamer();
            var second = new IdleStreamer();
            registry.RegisterSignalStreamer(first);
            registry.RegisterSignalStreamer(second);
            registry.AssociateStreamerWithTerminal(terminal, first);
            registry.AssociateStreamerWithTerminal(terminal, second);
            int streamers = registry.SignalStreamersByTerminal.Where(pair => pair.Key.HostID == RoutingFixture.DeskId).Sum(pair => pair.Value.Count);
            var type = typeof(PRIRORA.RoutingEngine.Router).Assembly.GetType("PRIRORA.RoutingEngine.SignalTypeStreamerRegistryCmd");
            object command = System.Activator.CreateInstance(type, RoutingFixture.Router, registry);
            MethodInfo printHost = type.GetMethod("PrintHost", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string) }, null);
            try
            {
                // As "ROUTER.Streaming.SignalTypeStreamers Desk" prints it.
                var output = InterpTests.RunLines(i => printHost.Invoke(command, new object[] { "Desk" }));

                string heading = output.Split('\n').Select(line => line.TrimEnd('\r')).Single(line => line.StartsWith("Signal streamers at terminals of "));
                Assert.EndsWith(" (" + streamers + " in total):", heading);
            }
            finally
            {
                registry.ClearAssociationsWithTerminal(terminal);
            }
        }

        /// <summary>A streamer of no signal type, so no stream of the other tests is given to it.</summary>
        private sealed class IdleStreamer : PRIRORA.RoutingEngine.Streaming.IStreamsSignalTypes
        {
            public PRIRORA.SolraLor.Signals SignalTypes => PRIRORA.SolraLor.Signals.None;
            public bool SupportsInternalStreams => true;
            public PRIRORA.RoutingEngine.Streaming.INominatesStreams StreamsNominator => null;
            public PRIRORA.RoutingEngine.Result ConfigureInternal(PRIRORA.RoutingEngine.Streaming.StateChange action, PRIRORA.RoutingEngine.Streaming.InternalStream internalStream) => PRIRORA.RoutingEngine.Result.Ok;
            public PRIRORA.RoutingEngine.Result ConfigureOriginToTerminal(PRIRORA.RoutingEngine.Streaming.StateChange action, PRIRORA.RoutingEngine.Streaming.OriginStream fromStream, PRIRORA.RoutingEngine.Streaming.TerminalStream toStream) => PRIRORA.RoutingEngine.Result.Ok;
            public PRIRORA.RoutingEngine.Result ConfigureThroughToTerminal(PRIRORA.RoutingEngine.Streaming.StateChange action, PRIRORA.RoutingEngine.Streaming.ThroughStream fromStream, PRIRORA.RoutingEngine.Streaming.TerminalStream toStream) => PRIRORA.RoutingEngine.Result.Ok;
            public PRIRORA.RoutingEngine.Result ConfigureOriginToThrough(PRIRORA.RoutingEngine.Streaming.StateChange action, PRIRORA.RoutingEngine.Streaming.OriginStream fromStream, PRIRORA.RoutingEngine.Streaming.ThroughStream toStream) => PRIRORA.RoutingEngine.Result.Ok;
            public PRIRORA.RoutingEngine.Result ConfigureThroughToThrough(PRIRORA.RoutingEngine.Streaming.StateChange action, PRIRORA.RoutingEngine.Streaming.ThroughStream fromStream, PRIRORA.RoutingEngine.Streaming.ThroughStream toStream) => PRIRORA.RoutingEngine.Result.Ok;
        }
    }
}
