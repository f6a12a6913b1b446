using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using Xunit;
using static PRIRORA.Tests.RoutingEngine.RoutingFixture;
using RoutingFixture = PRIRORA.Tests.RoutingEngine.RoutingFixture;

namespace PRIRORA.Tests.DualDomainRouting
{
    public class DualDomainChannelsTests
    {
        private sealed class Channels : ISpecifiesDualDomainChannelsConfiguration
        {
            public Channels(ushort offset, ushort count)
            {
                StartingChannelOffset = offset;
                ChannelCount = count;
            }

            public ushort ChannelCount { get; }
            public ushort StartingChannelOffset { get; }
        }

        /// <summary>
        /// A device's channels split between dual-domain routing (the configured range) and
        /// virtual tie lines (the channels before an offset range, or after a range at the start).
        /// </summary>
        [Fact]
        public void ChannelsSplitBetweenDualDomainRoutingAndVirtualTieLines()
        {
            var channels = Enumerable.Range(1, 16).ToArray();

            var offsetRange = new Channels(4, 8);
            Assert.Equal(Enumerable.Range(5, 8), channels.SelectDualDomainRoutingChannels(offsetRange));
            Assert.Equal(Enumerable.Range(1, 4), channels.SelectVirtualTieLinesChannels(offsetRange));

            var rangeAtStart = new Channels(0, 10);
            Assert.Equal(Enumerable.Range(1, 10), channels.SelectDualDomainRoutingChannels(rangeAtStart));
            Assert.Equal(Enumerable.Range(11, 6), channels.SelectVirtualTieLinesChannels(rangeAtStart));

            // A range past the end gives the channels there are.
            Assert.Equal(Enumerable.Range(13, 4), channels.SelectDualDomainRoutingChannels(new Channels(12, 8)));
        }

        private sealed class Device : ISpecifiesDualDomainDevice
        {
            public string DeviceName => "Box";
            public int TdmPortNumber => 1;
            public ISpecifiesDualDomainChannelsConfiguration DualDomainChannelsInputConfiguration { get; set; }
            public ISpecifiesDualDomainChannelsConfiguration DualDomainChannelsOutputConfiguration { get; set; }
        }

        /// <summary>
        /// Applying a device's configuration to its host domain puts the Dante audio channels outside
        /// the dual-domain ranges on the virtual tie lines layer (and the slot is connected through
        /// them); the channels inside leave it.
        /// </summary>
        [Fact]
        public void ApplyingAConfigurationPutsTheChannelsOutsideTheRangesOnTheVirtualTieLinesLayer()
        {
            var host = new Host(new HostID(0x1864), "Box");
            var slot = new Slot(new SubHost(host, 1, PRIRORA.TempestDante.IODevice.SubHostId.Audio.ToString()), 1, "1");
            var rx = Enumerable.Range(1, 4).Select(i => new Io(slot, (ushort)i, IoStyle.Destination, "Rx" + i, Signals.Audio, 1)).ToArray();
            var tx = Enumerable.Range(5, 4).Select(i => new Io(slot, (ushort)i, IoStyle.Source, "Tx" + i, Signals.Audio, 1)).ToArray();
            foreach (var io in rx.Concat(tx))
                io.Layers |= Layers.VirtualTieLines;

            host.ApplyDualDomainChannelsConfiguration(new Device { DualDomainChannelsInputConfiguration = new Channels(0, 2), DualDomainChannelsOutputConfiguration = new Channels(1, 3) });

            Assert.Equal(new[] { false, false, true, true }, rx.Select(io => io.Layers.HasFlag(Layers.VirtualTieLines)));
            Assert.Equal(new[] { true, false, false, false }, tx.Select(io => io.Layers.HasFlag(Layers.VirtualTieLines)));
            Assert.True(slot.IsConnected);
        }
    }

    /// <summary>
    /// Routes made by the routing engine between the console's domain and another host's: a route
    /// with one end on a host is dual-domain with respect to it, and one that ends on a device is
    /// not reported as crossing that device.
    /// </summary>
    [Collection("Routing engine")]
    public class DualDomainRoutesTests
    {
        private sealed class DeviceHostId : IProvidesHostId
        {
            public HostID HostId { get; set; }
            public event EventHandler HostIdChanged;
        }

        [Fact]
        public void ARouteToAnotherHostIsDualDomainButNotAcrossTheDeviceItEndsOn()
        {
            var device = new Host(new HostID(0x1862), "DualDomainBox");
            var deviceOut = new Component(new Io(new Slot(new SubHost(device, 1, "Local"), 1, "1"), 1, IoStyle.Destination, "Outputs", Signals.Audio, 1), 1, "Out", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(device);
            NetManager.Instance.Connections.Register(Link.BuildConnection(new ConnectionID(new Terminal(DeskId, 6), new Terminal(device.Address.HostID, 1), SignalFlows.Transmit)));
            RoutingFixture.Router.RouteStreamer.RegisterStreamingNode(Nodes.BuildNode(device));
            var reporter = new DeviceDualDomainRoutesReporter(new DeviceHostId { HostId = device.Address.HostID });
            var changes = 0;
            reporter.RoutesChanged += (sender, e) => changes++;

            Assert.Equal(new[] { Result.Ok }, Make(Playback, deviceOut));
            var route = Find(Playback, deviceOut);

            Assert.True(route.IsDualDomain(DeskId));
            Assert.True(route.IsDualDomain(device.Address.HostID));
            Assert.False(route.IsDualDomain(BackBox.Address.HostID));
            Assert.Equal(SignalFlows.Transmit, route.GetSignalFlowWithRespectToHost(DeskId));
            Assert.False(route.IsDualDomainAcrossDevice(device.Address.HostID));
            Assert.DoesNotContain(route, reporter.Routes);
            Assert.Equal(0, changes);
        }
    }

    /// <summary>
    /// The part as the program's start composes it (once: its bootstrap components register the
    /// DualDomainRouting command level on the interpreter), with the routing fixture's router.
    /// </summary>
    internal static class DualDomainPart
    {
        internal sealed class HostSampleRate : SampleRateStatus
        {
            public void Set(SampleRate rate)
            {
                SampleRate = rate;
            }
        }

        /// <summary>This host's environment, which ConsoleIO exports in the program.</summary>
        [Export(typeof(ISpecifiesLocalHostEnvironment))]
        private sealed class LocalHostEnvironment : ISpecifiesLocalHostEnvironment
        {
            public HostID LocalHostId => NetManager.Instance.LocalId;
            public SampleRateStatus SampleRateStatus => Rate;
        }

        public static readonly HostSampleRate Rate = new HostSampleRate();

        public static readonly CompositionContainer Container = Compose();

        private static CompositionContainer Compose()
        {
            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(AggregatedDualDomainRoutesReporter).Assembly),
                new TypeCatalog(typeof(LocalHostEnvironment)));
            var container = new CompositionContainer(catalog);
            container.ComposeExportedValue(RoutingFixture.Router);
            container.ComposeExportedValue(RoutingFixture.Router.RoutingServer);
            container.GetExportedValues<PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent>().ToArray();
            return container;
        }

        /// <summary>A device host on the fixture's link from this host, with one output.</summary>
        public static Component AddDevice(ushort hostId, string name, short terminal)
        {
            var device = new Host(new HostID(hostId), name);
            var deviceOut = new Component(new Io(new Slot(new SubHost(device, 1, "Local"), 1, "1"), 1, IoStyle.Destination, "Outputs", Signals.Audio, 1), 1, "Out", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(device);
            NetManager.Instance.Connections.Register(Link.BuildConnection(new ConnectionID(new Terminal(NetManager.Instance.LocalId, terminal), new Terminal(device.Address.HostID, 1), SignalFlows.Transmit)));
            RoutingFixture.Router.RouteStreamer.RegisterStreamingNode(Nodes.BuildNode(device));
            return deviceOut;
        }
    }

    /// <summary>
    /// When the TDM sample rate of this host changes from one rate to another, the routes between
    /// this host's domain and another's are dropped first (none on the first rate this host takes).
    /// </summary>
    [Collection("Routing engine")]
    public class HostTdmSampleRateChangeTests
    {
        [Fact]
        public void DualDomainRoutesAreDroppedBeforeTheTdmSampleRateChanges()
        {
            var container = DualDomainPart.Container;
            var deviceOut = DualDomainPart.AddDevice(0x1863, "DualDomainBox2", 6);

            Assert.Equal(new[] { Result.Ok }, Make(HereIn2, deviceOut));
            Assert.Contains(Find(HereIn2, deviceOut), container.GetExportedValue<AggregatedDualDomainRoutesReporter>().Routes);

            DualDomainPart.Rate.Set(SampleRate.Rate48000);
            Assert.NotNull(Find(HereIn2, deviceOut));

            DualDomainPart.Rate.Set(SampleRate.Rate96000);
            Assert.Null(Find(HereIn2, deviceOut));
        }
    }

    /// <summary>
    /// The dual-domain routes of this host: dropped all at once, held back by the bandwidth route
    /// inhibitor where the direction has no headroom, and their resources usage printed by the
    /// RESources command.
    /// </summary>
    [Collection("Routing engine")]
    public class DualDomainResourcesTests
    {
        private static readonly Component DeviceOut = DualDomainPart.AddDevice(0x1865, "DualDomainBox3", 7);

        private static DualDomainRoutesDropper Dropper => DualDomainPart.Container.GetExportedValue<DualDomainRoutesDropper>();

        [Fact]
        public void TheDropperDropsEveryDualDomainRouteOfThisHostAndSaysSoFirst()
        {
            Assert.Equal(new[] { Result.Ok }, Make(HereIn1, DeviceOut));
            var route = Find(HereIn1, DeviceOut);
            DroppedRoutesEventArgs dropping = null;
            EventHandler<DroppedRoutesEventArgs> handler = (sender, e) => dropping = e;
            Dropper.DroppingRoutes += handler;
            try
            {
                Dropper.DropAllDualDomainRoutes("test");
            }
            finally
            {
                Dropper.DroppingRoutes -= handler;
            }

            Assert.Null(Find(HereIn1, DeviceOut));
            Assert.NotNull(dropping);
            Assert.Contains(route, dropping.Routes);
            Assert.Empty(DualDomainPart.Container.GetExportedValue<AggregatedDualDomainRoutesReporter>().Routes);
        }

        /// <summary>
        /// With no device reporting allocated bandwidth, a new dual-domain route of this host has
        /// no headroom in its direction and is held back.
        /// </summary>
        [Fact]
        public void TheBandwidthInhibitorHoldsBackADualDomainRouteWithoutHeadroom()
        {
            Dropper.DropAllDualDomainRoutes("test");
            Assert.Equal(new[] { Result.Ok }, Make(HereIn2, DeviceOut));
            var route = Find(HereIn2, DeviceOut);
            Dropper.DropAllDualDomainRoutes("test");
            var inhibitor = DualDomainPart.Container.GetExportedValues<IInhibitsRouting>().Single(i => i.GetType().Name == "DualDomainBandwidthRouteInhibitor");

            inhibitor.HandlePrepare();
            Assert.True(inhibitor.IsRouteInhibited(route));
            Assert.Equal(SignalFlows.Tx, route.GetSignalFlowWithRespectToHost(NetManager.Instance.LocalId));
            inhibitor.HandleCleanup();
        }

        /// <summary>
        /// A checker of one device's sub host, in the manner of the audio server's virtual tie lines
        /// checkers: an end there is allocated for dual-domain routing unless it is on the virtual
        /// tie lines layer (the operator's).
        /// </summary>
        private sealed class SubHostChecker : PRIRORA.DualDomainRouting.RouteInhibition.DualDomainAllocationChecker
        {
            private readonly Address subHost;

            public SubHostChecker(Address subHost)
            {
                this.subHost = subHost;
                AddAddressChecker(this);
            }

            protected override bool TryCheckAddress(Address address, out bool isAddressAllocatedForDualDomain)
            {
                isAddressAllocatedForDualDomain = subHost.Nests(address) && !IsDomainInOperatorLayer(address);
                return subHost.Nests(address);
            }
        }

        [Fact]
        public void TheAllocationInhibitorHoldsBackARouteToAChannelAllocatedForDualDomainRouting()
        {
            var channel = DualDomainPart.AddDevice(0x1866, "DualDomainBox4", 8);
            new SubHostChecker(new Address(new HostID(0x1866), 1));
            Assert.Equal(new[] { Result.Ok }, Make(HereIn1, channel));
            var route = Find(HereIn1, channel);
            Dropper.DropAllDualDomainRoutes("test");
            var inhibitor = DualDomainPart.Container.GetExportedValues<IInhibitsRouting>().Single(i => i.GetType().Name == "DualDomainAllocationRouteInhibitor");

            Assert.True(inhibitor.IsRouteInhibited(route));
            channel.Layers |= Layers.VirtualTieLines;
            Assert.False(inhibitor.IsRouteInhibited(route));
        }

        [Fact]
        public void TheResourcesCommandPrintsTheProjectedAndAllocatedUsageOfBothDirections()
        {
            DualDomainPart.Container.GetExportedValue<AggregatedAllocatedResourcesUsageReporter>();
            var oldIn = Console.In;
            var oldOut = Console.Out;
            var output = new System.IO.StringWriter();
            try
            {
                Console.SetIn(new System.IO.StringReader("DualDomainRouting.RESources\n"));
                Console.SetOut(output);
                PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }

            var text = output.ToString();
            Assert.Contains("Projected resources:", text);
            Assert.Contains("Allocated resources:", text);
            Assert.Contains("headroom", text, StringComparison.OrdinalIgnoreCase);
            Assert.Equal(2, text.Split('\n').Count(line => Names(line, SignalFlows.Tx)));
            Assert.Equal(2, text.Split('\n').Count(line => Names(line, SignalFlows.Rx)));
        }

        private static bool Names(string line, SignalFlows direction)
        {
            return line.Contains(direction.ToString()) || line.Contains(direction.ToString().ToUpperInvariant());
        }
    }
}
