using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.AutoAdjustment;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor.Connections;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;
using Xunit;
using static PRIRORA.Tests.RoutingEngine.RoutingFixture;

namespace PRIRORA.Tests.DanteRouting
{
    /// <summary>
    /// The Dante routes reinitialiser as the program composes it, once per process: a DanteRouting init
    /// component, on 238's slot assigner, which announces a device's slot assignments once its routables
    /// are registered (here by <see cref="Registrar"/>, where the program's registrar follows the Dante
    /// routing devices), beside the routing fixture's router.
    /// </summary>
    internal static class ReinitialiserBed
    {
        [Export(typeof(IRegistersRoutablesAgainstChannelDrivers))]
        internal sealed class Registrar : IRegistersRoutablesAgainstChannelDrivers
        {
            public event EventHandler<DeviceAudioSourcesAndDestsEventArgs> RegisteredRoutablesAgainstDevice;

            public void Registered(DanteDeviceDriver device, IDanteAudioSource[] sources, IDanteAudioDest[] dests)
            {
                RegisteredRoutablesAgainstDevice?.Invoke(this, new DeviceAudioSourcesAndDestsEventArgs(device, sources, dests));
            }
        }

        private static readonly Lazy<CompositionContainer> container = new Lazy<CompositionContainer>(() =>
        {
            PRIRORA.Tests.RoutingEngine.RoutingFixture.Router.ToString();
            var composed = new CompositionContainer(new TypeCatalog(typeof(DanteRoutesReinitialiser), typeof(AudioChannelToTerminalSlotAssigner), typeof(Registrar)));
            Assert.Single(composed.GetExportedValues<IDanteRoutingInitComponent>());
            return composed;
        });

        public static DanteRoutesReinitialiser Reinitialiser => container.Value.GetExportedValue<DanteRoutesReinitialiser>();

        public static Registrar Routables => (Registrar)container.Value.GetExportedValue<IRegistersRoutablesAgainstChannelDrivers>();

        /// <summary>
        /// Takes the Dante subscription tracker (made by another test's Dante routing, if any) off the Dante
        /// registry's dests, as it follows each dest's receive channel, which <see cref="Dest"/> has not; returns
        /// what puts it back.
        /// </summary>
        public static Action DetachSubscriptionTracker()
        {
            var tracker = typeof(DanteRoutesReinitialiser).Assembly.GetType("PRIRORA.DanteRouting.DanteSubscriptionTracker", true);
            var lazy = tracker.GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (!(bool)lazy.GetType().GetProperty("IsValueCreated").GetValue(lazy)) return () => { };
            var instance = lazy.GetType().GetProperty("Value").GetValue(lazy);
            var dests = DanteIoRegistry.Instance.Dests;
            var registered = (EventHandler<PRIRORA.SolraLor.RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>>>)Delegate.CreateDelegate(
                typeof(EventHandler<PRIRORA.SolraLor.RegistrationEventArgs<AddressedRoutables<IDanteAudioDest>>>), instance, "OnDestsRegistered");
            var deregistered = (EventHandler<PRIRORA.SolraLor.RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>>>)Delegate.CreateDelegate(
                typeof(EventHandler<PRIRORA.SolraLor.RegistrationEventArgs<AddressedRoutable<IDanteAudioDest>>>), instance, "OnDestDeregistered");
            dests.ItemsRegistered -= registered;
            dests.ItemDeregistered -= deregistered;
            return () =>
            {
                dests.ItemsRegistered += registered;
                dests.ItemDeregistered += deregistered;
            };
        }

        /// <summary>A Dante dest (the routables are built on a device's receive channels).</summary>
        internal sealed class Dest : IDanteAudioDest
        {
            public RxChannel RxChannel => null;
            public int Index => 1;
            public string RouteName => "Input";
            public RoutingPoint RoutingPoint => RoutingPoint.Destination;
        }
    }

    [Collection("Routing engine")]
    public class DanteRoutesReinitialiserTests
    {
        /// <summary>
        /// A Dante dest that leaves the registry takes the local routes to it out of service; its
        /// terminal slot assignment (the device's slots, assigned once its routables are registered)
        /// has the router initialise them again.
        /// </summary>
        [Fact]
        public void ALostDanteDestTakesItsRoutesOutOfServiceAndItsSlotAssignmentInitialisesThemAgain()
        {
            _ = ReinitialiserBed.Reinitialiser;
            var dest = new ReinitialiserBed.Dest();
            var terminal = new Terminal(Wedge.Address.HostID, 9);
            var reattach = ReinitialiserBed.DetachSubscriptionTracker();
            Assert.True(DanteIoRegistry.Instance.Dests.Register(dest, Wedge));
            Assert.Equal(new[] { Result.Ok }, Make(Talkback, Wedge));
            var route = Find(Talkback, Wedge);
            try
            {
                // The router initialises its routes once a second passes without a request after its
                // first (the dest's registration is one); none comes with the loss.
                Thread.Sleep(2500);
                Assert.True(DanteIoRegistry.Instance.Dests.Deregister(dest));
                Thread.Sleep(2500);
                Assert.NotEqual(Route.Activity.Active, route.ActivityStatus);

                DanteAudioSlotAssignmentRegistry.Dests.RegisterIncrementalAssignmentsAtTerminal(terminal, new IDanteAudioDest[] { dest });

                var clock = Stopwatch.StartNew();
                while (route.ActivityStatus != Route.Activity.Active && clock.ElapsedMilliseconds < 5000)
                    Thread.Sleep(50);
                Assert.Equal(Route.Activity.Active, route.ActivityStatus);
            }
            finally
            {
                DanteAudioSlotAssignmentRegistry.Dests.DeregisterAllAssignmentsAtTerminal(terminal);
                DanteIoRegistry.Instance.Dests.Deregister(dest);
                PRIRORA.Tests.RoutingEngine.RoutingFixture.Router.RoutingServer.DropRoutes(new[] { route }, "test");
                reattach();
            }
        }
    }
}
