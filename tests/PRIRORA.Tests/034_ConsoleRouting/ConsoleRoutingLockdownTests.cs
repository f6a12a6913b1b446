using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using Xunit;

namespace PRIRORA.Tests.ConsoleRouting
{
    /// <summary>
    /// Routing lock-down as the console composes it: the ConsoleRouting command level (MEF) with its
    /// LOCKDOWN command, and the routing and unrouting enforcers the routing server imports, over a
    /// sub host of the routing fixture's desk with one input and one output routed to each other.
    /// The project state monitor stands where the audio server's would be.
    /// </summary>
    public class ConsoleRoutingLockdownTests
    {
        private sealed class ProjectState : IRoutingLockdownProjectStateMonitor
        {
            public bool IsLoadOrClearInProgress { get; set; }
        }

        private sealed class SuspendedToken : RoutingLockdownToken
        {
            public SuspendedToken() : base(true) { }

            public override string DisplayName => "Suspended";
        }

        private static readonly ProjectState State = new ProjectState();
        private static readonly SubHost Lock;
        private static readonly Component Input;
        private static readonly Component Output;
        private static readonly IInhibitsRouting RoutingEnforcer;
        private static readonly IInhibitsUnrouting UnroutingEnforcer;

        static ConsoleRoutingLockdownTests()
        {
            Singleton<LockdownRegistry>.Instance.RegisterProjectStateMonitor(State);

            var subHost = Lock = new SubHost(RoutingFixture.Desk, 34, "Lock");
            var slot = new Slot(subHost, 1, "1");
            Input = new Component(new Io(slot, 1, IoStyle.Source, "Inputs", Signals.Audio, 1), 1, "In", Signals.Audio, 1);
            Output = new Component(new Io(slot, 2, IoStyle.Destination, "Outputs", Signals.Audio, 1), 1, "Out", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(subHost);

            var assembly = typeof(LockdownRegistry).Assembly;
            var container = new CompositionContainer(new TypeCatalog(
                assembly.GetType("PRIRORA.ConsoleRouting.ConsoleRoutingCommands"),
                typeof(RoutingLockdownEnforcer),
                assembly.GetType("PRIRORA.ConsoleRouting.UnroutingLockdownEnforcer")));
            container.GetExportedValues<IServerBootstrapComponent>().ToArray();
            RoutingEnforcer = container.GetExportedValue<IInhibitsRouting>();
            UnroutingEnforcer = container.GetExportedValue<IInhibitsUnrouting>();
        }

        private static string Lockdown(string arguments)
        {
            var oldIn = Console.In;
            var oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader("ConsoleRouting.LOCKDOWN " + arguments + "\n"));
                Console.SetOut(output);
                Singleton<Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        private static bool IsLocked(Component component) => Singleton<LockdownRegistry>.Instance.GetActiveLockdownTokens(component.Address) != null;

        [Fact]
        public void TheLockdownCommandLocksReportsTogglesAndReleasesADomain()
        {
            Assert.Contains("Locked-down", Lockdown("Desk.Lock.1.Outputs.Out -a"));
            Assert.True(IsLocked(Output));
            Assert.Contains("is already locked-down", Lockdown("Desk.Lock.1.Outputs.Out -a"));
            Assert.Contains("DiagnosticLockdown", Lockdown(""), StringComparison.OrdinalIgnoreCase);

            Assert.Contains("Removed", Lockdown("Desk.Lock.1.Outputs.Out -t"));
            Assert.False(IsLocked(Output));
            Lockdown("Desk.Lock.1.Outputs.Out -t");
            Assert.True(IsLocked(Output));
            Lockdown("Desk.Lock.1.Outputs.Out -r");
            Assert.False(IsLocked(Output));

            Assert.Contains("Failed to resolve \"Desk.Lock.9\"", Lockdown("Desk.Lock.9 -a"));
        }

        [Fact]
        public void ALockedDownEndHoldsBackRoutingAndUnroutingOfItsRoutes()
        {
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(Input, Output));
            var route = RoutingFixture.Find(Input, Output);
            var token = new SuspendedToken();
            try
            {
                Assert.False(RoutingEnforcer.IsRouteInhibited(route));
                Assert.False(UnroutingEnforcer.InhibitsUnmakingExistingRoute(route));

                // A lock on the sub host covers the components inside it.
                Assert.True(Singleton<LockdownRegistry>.Instance.RegisterTokenAgainstAddress(token, Lock.Address));
                Assert.True(RoutingEnforcer.IsRouteInhibited(route));
                Assert.True(UnroutingEnforcer.InhibitsUnmakingExistingRoute(route));
                RoutingEnforcer.HandleInhibitedRoute(route);

                // A token that opts in is set aside while a project loads or clears.
                State.IsLoadOrClearInProgress = true;
                Assert.False(RoutingEnforcer.IsRouteInhibited(route));
            }
            finally
            {
                State.IsLoadOrClearInProgress = false;
                Singleton<LockdownRegistry>.Instance.DeregisterTokenFromAddress(token, Lock.Address);
                RoutingFixture.Router.RoutingServer.UnmakeRoutes(Input.Address, Output.Address, "test");
            }
            Assert.False(IsLocked(Input));
        }
    }
}
