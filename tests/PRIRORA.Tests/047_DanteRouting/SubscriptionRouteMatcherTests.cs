using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante;
using PRIRORA.Tests.DanteDotNet;
using Xunit;
using static PRIRORA.Tests.RoutingEngine.RoutingFixture;
using DeviceState = SolteRen.Routing.DeviceState;

namespace PRIRORA.Tests.DanteRouting
{
    /// <summary>
    /// The Dante init components that mirror Dante subscriptions as shadow routes, composed once per process with
    /// their route matcher on the routing fixture's router: the listener for Dante sources becoming available and the
    /// subscription tracker of the dests.
    /// </summary>
    internal static class MatcherBed
    {
        private static readonly Lazy<CompositionContainer> container = new Lazy<CompositionContainer>(() =>
        {
            var assembly = typeof(DanteIoRegistry).Assembly;
            var composed = new CompositionContainer(new TypeCatalog(
                assembly.GetType("PRIRORA.DanteRouting.DanteAudioSourceAvailabilityListener", true),
                assembly.GetType("PRIRORA.DanteRouting.SubscriptionTracker", true),
                assembly.GetType("PRIRORA.DanteRouting.SubscriptionRouteMatcher", true)), Container);
            Assert.Equal(2, composed.GetExportedValues<IDanteRoutingInitComponent>().Count());
            return composed;
        });

        public static void Compose() => _ = container.Value;
    }

    /// <summary>
    /// The Dante init component that listens for Dante sources becoming available, composed with the subscription
    /// route matcher on the routing fixture's router: a dest whose receive channel is subscribed on the Dante network
    /// to a source that becomes available gets a shadow route from that source, where both are local (Io) domains.
    /// </summary>
    [Collection("Routing engine")]
    public class SubscriptionRouteMatcherTests
    {
        private sealed class Source : IDanteAudioSource
        {
            public TxChannel TxChannel { get; set; }
            public int Index => 1;
            public string RouteName => "Output";
            public RoutingPoint RoutingPoint => RoutingPoint.Source;
        }

        private sealed class Dest : IDanteAudioDest
        {
            public RxChannel RxChannel { get; set; }
            public int Index => 1;
            public string RouteName => "Input";
            public RoutingPoint RoutingPoint => RoutingPoint.Destination;
        }

        [Fact]
        public void A_source_becoming_available_gets_a_shadow_route_to_the_dest_subscribed_to_it()
        {
            _ = ReinitialiserBed.Reinitialiser;
            _ = PRIRORA.DanteRouting.IO.AudioSourceLookup.Instance;
            MatcherBed.Compose();
            var created = new ConcurrentQueue<RoutingDevice>();
            EventHandler<RoutingDeviceEventArgs> onCreated = (sender, e) => created.Enqueue(e.RoutingDevice);
            var reattach = ReinitialiserBed.DetachSubscriptionTracker();
            var layers = new[] { BackIn.Layers, Fill.Layers };
            Source source = null;
            Dest dest = null;
            using (DanteTestBed.Browse())
            {
                Devices.DeviceCreated += onCreated;
                try
                {
                    BackIn.Layers |= Layers.Io;
                    Fill.Layers |= Layers.Io;
                    DanteNetwork.AddDevice("Match-Dev", 2, 1);
                    DanteTestBed.WaitFor(() => created.Any(d => d.Names.BrowsedName == "Match-Dev"), "the routing device");
                    RoutingDevice device = created.First(d => d.Names.BrowsedName == "Match-Dev");
                    DanteTestBed.WaitFor(() => device.State == DeviceState.Active && device.DeviceTxChannels.HasObtainedChannels && device.DeviceRxChannels.HasObtainedChannels, "the channels");
                    source = new Source { TxChannel = device.DeviceTxChannels.GetChannelByIndex(1) };
                    dest = new Dest { RxChannel = device.DeviceRxChannels.GetChannelByIndex(0) };
                    Assert.True(DanteIoRegistry.Instance.Dests.Register(dest, Fill));
                    Assert.True(DanteNetwork.Subscribe("Match-Dev", "01", "Match-Dev", "02"));
                    Assert.False(RouteDatabase.Instance.AreRoutedToEachOther(BackIn.Address, Fill.Address));

                    Assert.True(DanteIoRegistry.Instance.Sources.Register(source, BackIn));

                    var clock = Stopwatch.StartNew();
                    while (!RouteDatabase.Instance.AreRoutedToEachOther(BackIn.Address, Fill.Address) && clock.ElapsedMilliseconds < 5000)
                        Thread.Sleep(50);
                    Assert.True(RouteDatabase.Instance.AreRoutedToEachOther(BackIn.Address, Fill.Address));
                }
                finally
                {
                    Devices.DeviceCreated -= onCreated;
                    var route = Find(BackIn, Fill);
                    if (route != null)
                        PRIRORA.Tests.RoutingEngine.RoutingFixture.Router.RoutingServer.DropRoutes(new[] { route }, "test");
                    if (source != null)
                        DanteIoRegistry.Instance.Sources.Deregister(source);
                    if (dest != null)
                        DanteIoRegistry.Instance.Dests.Deregister(dest);
                    BackIn.Layers = layers[0];
                    Fill.Layers = layers[1];
                    reattach();
                    DanteNetwork.RemoveDevice("Match-Dev");
                    DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Match-Dev") == null, "the device gone");
                }
            }
        }

        /// <summary>
        /// The subscription tracker matches a dest at once when it comes into the registry already subscribed: the
        /// source it is subscribed to gets a shadow route to it.
        /// </summary>
        [Fact]
        public void A_dest_registered_with_a_subscription_gets_a_shadow_route_from_its_source()
        {
            _ = PRIRORA.DanteRouting.IO.AudioSourceLookup.Instance;
            MatcherBed.Compose();
            var created = new ConcurrentQueue<RoutingDevice>();
            EventHandler<RoutingDeviceEventArgs> onCreated = (sender, e) => created.Enqueue(e.RoutingDevice);
            var layers = new[] { BackIn.Layers, Fill.Layers };
            Source source = null;
            Dest dest = null;
            using (DanteTestBed.Browse())
            {
                Devices.DeviceCreated += onCreated;
                try
                {
                    BackIn.Layers |= Layers.Io;
                    Fill.Layers |= Layers.Io;
                    DanteNetwork.AddDevice("Track-Dev", 2, 1);
                    DanteTestBed.WaitFor(() => created.Any(d => d.Names.BrowsedName == "Track-Dev"), "the routing device");
                    RoutingDevice device = created.First(d => d.Names.BrowsedName == "Track-Dev");
                    DanteTestBed.WaitFor(() => device.State == DeviceState.Active && device.DeviceTxChannels.HasObtainedChannels && device.DeviceRxChannels.HasObtainedChannels, "the channels");
                    source = new Source { TxChannel = device.DeviceTxChannels.GetChannelByIndex(1) };
                    dest = new Dest { RxChannel = device.DeviceRxChannels.GetChannelByIndex(0) };
                    Assert.True(DanteIoRegistry.Instance.Sources.Register(source, BackIn));
                    Assert.True(DanteNetwork.Subscribe("Track-Dev", "01", "Track-Dev", "02"));
                    Thread.Sleep(1500);
                    Assert.False(RouteDatabase.Instance.AreRoutedToEachOther(BackIn.Address, Fill.Address));

                    Assert.True(DanteIoRegistry.Instance.Dests.Register(dest, Fill));

                    Assert.True(RouteDatabase.Instance.AreRoutedToEachOther(BackIn.Address, Fill.Address));
                }
                finally
                {
                    Devices.DeviceCreated -= onCreated;
                    var route = Find(BackIn, Fill);
                    if (route != null)
                        PRIRORA.Tests.RoutingEngine.RoutingFixture.Router.RoutingServer.DropRoutes(new[] { route }, "test");
                    if (source != null)
                        DanteIoRegistry.Instance.Sources.Deregister(source);
                    if (dest != null)
                        DanteIoRegistry.Instance.Dests.Deregister(dest);
                    BackIn.Layers = layers[0];
                    Fill.Layers = layers[1];
                    DanteNetwork.RemoveDevice("Track-Dev");
                    DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Track-Dev") == null, "the device gone");
                }
            }
        }
    }
}
