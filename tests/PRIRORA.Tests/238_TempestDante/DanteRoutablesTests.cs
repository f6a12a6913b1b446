using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.Tests.DanteDotNet;
using PRIRORA.Tests.DanteRouting;
using Xunit;
using DeviceState = SolteRen.Routing.DeviceState;

namespace PRIRORA.Tests.TempestDanteIODeviceRouting
{
    /// <summary>
    /// The Dante audio routables as the program joins them: the part's routable builder composed by
    /// MEF (it follows the routing devices of the Dante API over the stand-in network), and the
    /// routables it builds registered against their domains in DanteRouting's I/O registry.
    /// </summary>
    [Collection("Console")]
    public class DanteRoutablesTests
    {
        private static readonly Lazy<CompositionContainer> container = new Lazy<CompositionContainer>(() =>
        {
            DanteTestBed.Start();
            return new CompositionContainer(new AssemblyCatalog(typeof(DanteDeviceAudioSource).Assembly));
        });

        private static ILooksUpAudioRoutablesByChannel Lookup => container.Value.GetExportedValue<ILooksUpAudioRoutablesByChannel>();

        private static IBuildsAudioRoutables Builder => container.Value.GetExportedValue<IBuildsAudioRoutables>();

        /// <summary>
        /// A host with one Dante source and one Dante dest component.
        /// </summary>
        private static readonly Lazy<Host> box = new Lazy<Host>(() =>
        {
            var host = new Host(new HostID(0x2380), "Tdr-Box");
            var slot = new Slot(new SubHost(host, 1, "Dante"), 1, "1");
            new Component(new Io(slot, 1, IoStyle.Source, "Tx", Signals.Audio, 1), 1, "Tx 1", Signals.Audio, 1);
            new Component(new Io(slot, 2, IoStyle.Destination, "Rx", Signals.Audio, 1), 1, "Rx 1", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(host);
            return host;
        });

        private static Component BoxComponent(IoStyle style) =>
            NetManager.Instance.Domains.GetNestedDomains(box.Value.Address).OfType<Component>()
                .Single(component => style == IoStyle.Source ? component.Address.IsSource : component.Address.IsDestination);

        /// <summary>
        /// Browses until the routing device of this network device is active, with its routables
        /// built; the device is taken off the network again when the test ends.
        /// </summary>
        private static void WithActiveDevice(string name, Action<RoutingDevice> test)
        {
            _ = Lookup;
            var created = new ConcurrentQueue<RoutingDevice>();
            EventHandler<RoutingDeviceEventArgs> onCreated = (sender, e) => created.Enqueue(e.RoutingDevice);
            using (DanteTestBed.Browse())
            {
                Devices.DeviceCreated += onCreated;
                try
                {
                    DanteNetwork.AddDevice(name, 2, 2);
                    DanteTestBed.WaitFor(() => created.Any(d => d.Names.BrowsedName == name), "the routing device");
                    RoutingDevice device = created.First(d => d.Names.BrowsedName == name);
                    DanteTestBed.WaitFor(() => device.State == DeviceState.Active && Builder.HasBuiltAudioRoutablesForDevice(device), "the device's routables");
                    test(device);
                }
                finally
                {
                    Devices.DeviceCreated -= onCreated;
                    DanteNetwork.RemoveDevice(name);
                    DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice(name) == null, "the device gone");
                }
            }
        }

        [Fact]
        public void EachChannelOfAnActiveRoutingDeviceGetsARoutableUntilItsChannelsAreLostAndAgainWhenTheyReturn()
        {
            WithActiveDevice("Tdr-Build", device =>
            {
                TxChannel tx = device.DeviceTxChannels.GetChannelByName("02");
                RxChannel rx = device.DeviceRxChannels.GetChannelByName("01");
                IDanteAudioSource source = Lookup.LookupAudioSource(tx);
                IDanteAudioDest dest = Lookup.LookupAudioDest(rx);
                Assert.Same(tx, source.TxChannel);
                Assert.Equal(tx.Index, source.Index);
                Assert.Same(rx, dest.RxChannel);
                Assert.False(Builder.TryBuildRoutingObjects(device));

                DanteNetwork.RemoveDevice("Tdr-Build");
                DanteTestBed.WaitFor(() => !Builder.HasBuiltAudioRoutablesForDevice(device), "the routables dropped");

                DanteNetwork.AddDevice("Tdr-Build", 2, 2);
                DanteTestBed.WaitFor(() => Builder.HasBuiltAudioRoutablesForDevice(device), "the routables built again");
                Assert.NotNull(Lookup.LookupAudioSource(device.DeviceTxChannels.GetChannelByName("02")));
            });
        }

        [Fact]
        public void ARegisteredDanteSourceIsFoundByItsChannelAndByDeviceAndChannelNameUntilDeregistered()
        {
            WithActiveDevice("Tdr-Lookup", device =>
            {
                TxChannel tx = device.DeviceTxChannels.GetChannelByName("01");
                IDanteAudioSource source = Lookup.LookupAudioSource(tx);
                var available = new ConcurrentQueue<IDanteAudioSource>();
                EventHandler<RegistrationEventArgs<IDanteAudioSource>> onAvailable = (sender, e) => available.Enqueue(e.Item);
                AudioSourceLookup.Instance.AudioSourceAvailable += onAvailable;
                try
                {
                    Assert.True(DanteIoRegistry.Instance.Sources.Register(source, BoxComponent(IoStyle.Source)));

                    Assert.Same(source, AudioSourceLookup.Instance.Lookup(tx));
                    Assert.Same(source, AudioSourceLookup.Instance.Lookup("Tdr-Lookup", "01"));
                    Assert.Null(AudioSourceLookup.Instance.Lookup("Tdr-Lookup", "02"));
                    Assert.Equal(new[] { source }, available.ToArray());
                    Assert.Same(source, DanteIoRegistry.Instance.Sources.GetByAddress(BoxComponent(IoStyle.Source).Address));
                }
                finally
                {
                    AudioSourceLookup.Instance.AudioSourceAvailable -= onAvailable;
                    DanteIoRegistry.Instance.Sources.Deregister(source);
                }

                Assert.Null(AudioSourceLookup.Instance.Lookup(tx));
            });
        }

        [Fact]
        public void ARoutingDeviceThatLosesItsChannelsHasItsRegisteredDanteRoutablesDeregistered()
        {
            DanteRoutingBed.Start();
            WithActiveDevice("Tdr-Lost", device =>
            {
                IDanteAudioSource source = Lookup.LookupAudioSource(device.DeviceTxChannels.GetChannelByName("01"));
                IDanteAudioDest dest = Lookup.LookupAudioDest(device.DeviceRxChannels.GetChannelByName("02"));
                Assert.True(DanteIoRegistry.Instance.Sources.Register(source, BoxComponent(IoStyle.Source)));
                Assert.True(DanteIoRegistry.Instance.Dests.Register(dest, BoxComponent(IoStyle.Destination)));

                DanteNetwork.RemoveDevice("Tdr-Lost");

                DanteTestBed.WaitFor(() => !DanteIoRegistry.Instance.Sources.IsRegistered(source), "the source deregistered");
                DanteTestBed.WaitFor(() => !DanteIoRegistry.Instance.Dests.IsRegistered(dest), "the dest deregistered");
            });
        }

        [Fact]
        public void AStreamFromTheTerminalSlotOfARegisteredDanteSourceUsesThatSourcesAddress()
        {
            WithActiveDevice("Tdr-Stream", device =>
            {
                IDanteAudioSource source = Lookup.LookupAudioSource(device.DeviceTxChannels.GetChannelByName("01"));
                Address sourceAddress = BoxComponent(IoStyle.Source).Address;
                Terminal terminal = new Terminal(box.Value.Address.HostID, 7);
                var stream = new OriginStream(NetManager.Instance.LocalId, Signals.Audio,
                    new TerminalSpecifier(terminal, 1, DanteCommunicationsProtocol.Instance, new Address(NetManager.Instance.LocalId)));
                try
                {
                    Assert.True(DanteIoRegistry.Instance.Sources.Register(source, BoxComponent(IoStyle.Source)));
                    Assert.False(StreamToAddressMatcher.IsStreamUsingAddress(stream, sourceAddress));

                    DanteAudioSlotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal(terminal, new[] { source });

                    Assert.True(StreamToAddressMatcher.IsStreamUsingAddress(stream, sourceAddress));
                    Assert.False(StreamToAddressMatcher.IsStreamUsingAddress(stream, BoxComponent(IoStyle.Destination).Address));
                }
                finally
                {
                    DanteAudioSlotAssignmentRegistry.Sources.DeregisterAllAssignmentsAtTerminal(terminal);
                    DanteIoRegistry.Instance.Sources.Deregister(source);
                }
            });
        }

        [Fact]
        public void RoutablesListsTheDanteSourcesRegisteredWithinADomain()
        {
            WithActiveDevice("Tdr-Listed", device =>
            {
                IDanteAudioSource source = Lookup.LookupAudioSource(device.DeviceTxChannels.GetChannelByName("02"));
                DanteRoutingBed.Start();
                Assert.True(DanteIoRegistry.Instance.Sources.Register(source, BoxComponent(IoStyle.Source)));
                try
                {
                    var output = InterpTests.RunLines(interp => interp.CmdInterpLoop(), "DanteRouting.ROUTables Tdr-Box -s");

                    Assert.Contains("Found 1 sources:", output);
                    Assert.Contains("Tdr-Listed", output);
                }
                finally
                {
                    DanteIoRegistry.Instance.Sources.Deregister(source);
                }

                var none = InterpTests.RunLines(interp => interp.CmdInterpLoop(), "DanteRouting.ROUTables Tdr-Box");
                Assert.Contains("No Dante sources found within", none);
                Assert.Contains("No Dante dests found within", none);
            });
        }
    }
}
