using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.Tests.RoutingEngine
{
    /// <summary>
    /// The routing engine as the program composes it (MEF, one router per process) on a network
    /// of a console host "Desk" (audio inputs and outputs, a MIDI output), hosts StageBox and
    /// SideBox that Desk sends audio to over a test link, a host BackBox with its own input and
    /// output, and channels on this node's own host; each host has a dynamic streaming node. An
    /// audio streamer, the local routing client and an inhibitor that holds back routes to the
    /// headphones stand where the program's parts would.
    /// </summary>
    internal static class RoutingFixture
    {
        /// <summary>The node's own host, as the program registers it at start-up.</summary>
        private sealed class LocalHostProvider : IProvidesLocalHost
        {
            public LocalHostProvider(Host localHost)
            {
                LocalHost = localHost;
            }

            public Host LocalHost { get; }
        }

        public static readonly HostID DeskId = new HostID(0x1820);

        public static readonly RecordingStreamer Streamer = new RecordingStreamer();

        public static readonly RecordingClient Client = new RecordingClient(NetManager.Instance.LocalId);

        public static Host Desk { get; private set; }
        public static Component Mic { get; private set; }
        public static Component Speaker { get; private set; }
        public static Component Headphones { get; private set; }
        public static Component Line { get; private set; }
        public static Component MidiOut { get; private set; }
        public static Component Monitor { get; private set; }
        public static Component Talkback { get; private set; }
        public static Component Playback { get; private set; }
        public static Component Stage { get; private set; }
        public static Component Recorder { get; private set; }
        public static Host StageBox { get; private set; }
        public static Component Wedge { get; private set; }
        public static Host SideBox { get; private set; }
        public static Component Fill { get; private set; }
        public static Host BackBox { get; private set; }
        public static Component BackIn { get; private set; }
        public static Component BackOut { get; private set; }
        public static Component HereIn1 { get; private set; }

        /// <summary>
        /// The local host's sub host of this index, registered: the one already there (the program's
        /// sub host lookup registers every sub host of the product once it is first asked) or a new one.
        /// A test's slots go under it and are registered themselves.
        /// </summary>
        public static SubHost LocalSubHost(Host here, ushort index, string name)
        {
            SubHost subHost = NetManager.Instance.Domains.GetSubDomains(here.Address).OfType<SubHost>().FirstOrDefault(registered => registered.Index == index);
            if (subHost == null)
            {
                subHost = new SubHost(here, index, name);
                NetManager.Instance.Domains.Register(subHost);
            }
            return subHost;
        }
        public static Component HereIn2 { get; private set; }
        public static Component HereOut { get; private set; }
        public static readonly TestLink Link = new TestLink();

        /// <summary>Makes the routes of one source and one destination for the local client.</summary>
        public static Result[] Make(Component source, Component destination, ReplaceMode replaceMode = ReplaceMode.None)
        {
            return Router.RoutingServer.MakeRoutes(new AddressedRoutesSpecifier(source.Address, destination.Address)
            {
                ClientId = NetManager.Instance.LocalId,
                Behaviour = new RoutingBehaviour(FailurePolicy.Abort, replaceMode, true),
            });
        }

        public static Route Find(Component source, Component destination)
        {
            return RouteDatabase.Instance.GetRoute(source.Address, destination.Address);
        }

        public static Router Router { get; }

        /// <summary>The container the engine is composed in, for tests that collect its bootstrap exports.</summary>
        public static CompositionContainer Container { get; }

        /// <summary>The router's snapshot save and load, and its loaders, as the program composes them.</summary>
        public static PRIRORA.RoutingEngine.Snapshotting.Snapshotter Snapshotter { get; }
        public static PRIRORA.RoutingEngine.Snapshotting.SnapshotLoaderRegistry SnapshotLoaders { get; }

        /// <summary>Builds the streaming node of a host that a test adds.</summary>
        public static DynamicStreamingNode.Factory Nodes { get; }

        /// <summary>Builds the static streaming node of a device host (a bulk I/O device's).</summary>
        public static StaticStreamingNode.Factory StaticNodes { get; }

        /// <summary>The streaming resource allocators of the protocols, where a test adds its protocol's.</summary>
        public static StreamingResourceAllocatorRegistry Allocators { get; }

        static RoutingFixture()
        {
            var container = Container = new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(typeof(Router).Assembly), new TypeCatalog(typeof(HeadphonesInhibitor))));
            Router = container.GetExportedValue<Router>();

            Desk = new Host(DeskId, "Desk");
            var local = new SubHost(Desk, 1, "Local");
            var slot = new Slot(local, 1, "1");
            var inputs = new Io(slot, 1, IoStyle.Source, "Inputs", Signals.Audio, 1);
            var outputs = new Io(slot, 2, IoStyle.Destination, "Outputs", Signals.Audio, 1);
            var midi = new Io(slot, 3, IoStyle.Destination, "Midi", Signals.Midi, 1);
            Mic = new Component(inputs, 1, "Mic", Signals.Audio, 1);
            Line = new Component(inputs, 2, "Line", Signals.Audio, 1);
            Talkback = new Component(inputs, 3, "Talkback", Signals.Audio, 1);
            Speaker = new Component(outputs, 1, "Speaker", Signals.Audio, 1);
            Headphones = new Component(outputs, 2, "Headphones", Signals.Audio, 1);
            Monitor = new Component(outputs, 3, "Monitor", Signals.Audio, 1);
            Stage = new Component(outputs, 4, "Stage", Signals.Audio, 1);
            Recorder = new Component(outputs, 5, "Recorder", Signals.Audio, 1);
            Playback = new Component(inputs, 4, "Playback", Signals.Audio, 1);
            MidiOut = new Component(midi, 1, "Out", Signals.Midi, 1);
            NetManager.Instance.Domains.Register(Desk);

            StageBox = new Host(new HostID(0x1821), "StageBox");
            var stageOutputs = new Io(new Slot(new SubHost(StageBox, 1, "Local"), 1, "1"), 1, IoStyle.Destination, "Outputs", Signals.Audio, 1);
            Wedge = new Component(stageOutputs, 1, "Wedge", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(StageBox);
            NetManager.Instance.Connections.Register(Link.BuildConnection(new ConnectionID(new Terminal(DeskId, 1), new Terminal(StageBox.Address.HostID, 1), SignalFlows.Transmit)));
            SideBox = new Host(new HostID(0x1822), "SideBox");
            Fill = new Component(new Io(new Slot(new SubHost(SideBox, 1, "Local"), 1, "1"), 1, IoStyle.Destination, "Outputs", Signals.Audio, 1), 1, "Fill", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(SideBox);
            BackBox = new Host(new HostID(0x1823), "BackBox");
            var backSlot = new Slot(new SubHost(BackBox, 1, "Local"), 1, "1");
            BackIn = new Component(new Io(backSlot, 1, IoStyle.Source, "Inputs", Signals.Audio, 1), 1, "In", Signals.Audio, 1);
            BackOut = new Component(new Io(backSlot, 2, IoStyle.Destination, "Outputs", Signals.Audio, 1), 1, "Out", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(BackBox);
            var here = (Host)NetManager.Instance.Domains.GetDomain(new Address(NetManager.Instance.LocalId));
            var hereSlot = new Slot(LocalSubHost(here, 1, "Local"), 1, "1");
            var hereInputs = new Io(hereSlot, 1, IoStyle.Source, "Inputs", Signals.Audio, 1);
            HereIn1 = new Component(hereInputs, 1, "1", Signals.Audio, 1);
            HereIn2 = new Component(hereInputs, 2, "2", Signals.Audio, 1);
            HereOut = new Component(new Io(hereSlot, 2, IoStyle.Destination, "Outputs", Signals.Audio, 1), 1, "1", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(hereSlot);
            Singleton<LocalHostProviderManager>.Instance.RegisterLocalHostProvider(new LocalHostProvider(here));
            Snapshotter = container.GetExportedValue<PRIRORA.RoutingEngine.Snapshotting.Snapshotter>();
            SnapshotLoaders = container.GetExportedValue<PRIRORA.RoutingEngine.Snapshotting.SnapshotLoaderRegistry>();
            NetManager.Instance.Connections.Register(Link.BuildConnection(new ConnectionID(new Terminal(DeskId, 2), new Terminal(SideBox.Address.HostID, 1), SignalFlows.Transmit)));
            Allocators = container.GetExportedValue<StreamingResourceAllocatorRegistry>();
            Allocators.Register(Link);

            var nodes = Nodes = container.GetExportedValue<DynamicStreamingNode.Factory>();
            StaticNodes = container.GetExportedValue<StaticStreamingNode.Factory>();
            Router.RouteStreamer.RegisterStreamingNode(nodes.BuildNode(Desk));
            Router.RouteStreamer.RegisterStreamingNode(nodes.BuildNode(StageBox));
            Router.RouteStreamer.RegisterStreamingNode(nodes.BuildNode(SideBox));
            Router.RouteStreamer.RegisterStreamingNode(nodes.BuildNode(BackBox));
            Router.RouteStreamer.RegisterStreamingNode(nodes.BuildNode(here));
            container.GetExportedValue<SignalTypeStreamerRegistry>().RegisterSignalStreamer(Streamer);
            RoutingClientRegistry.Register(Client.ClientId, Client);
        }
    }
}
