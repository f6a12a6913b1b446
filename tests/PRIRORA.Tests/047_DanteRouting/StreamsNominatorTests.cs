using System;
using System.Collections.Concurrent;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.TempestDante;
using PRIRORA.Tests.DanteDotNet;
using Xunit;
using static PRIRORA.Tests.RoutingEngine.RoutingFixture;
using DeviceState = SolteRen.Routing.DeviceState;

namespace PRIRORA.Tests.DanteRouting
{
    /// <summary>
    /// The Dante streams nominator that the start hands the router (047's StreamingNodesNominator nominates nodes
    /// through it): for a Dante dest, of the candidate streams out it nominates the one that carries the transmit
    /// channel the dest's receive channel is subscribed to on the Dante network.
    /// </summary>
    [Collection("Routing engine")]
    public class StreamsNominatorTests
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

        private sealed class StreamOut : IStreamsOut
        {
            public TerminalSpecifier Tx { get; set; }
        }

        [Fact]
        public void A_dests_subscribed_transmit_channel_nominates_the_stream_carrying_it()
        {
            _ = ReinitialiserBed.Reinitialiser;
            _ = PRIRORA.DanteRouting.IO.AudioSourceLookup.Instance;
            var created = new ConcurrentQueue<RoutingDevice>();
            EventHandler<RoutingDeviceEventArgs> onCreated = (sender, e) => created.Enqueue(e.RoutingDevice);
            var terminal = new Terminal(BackBox.Address.HostID, 47);
            var reattach = ReinitialiserBed.DetachSubscriptionTracker();
            Source first = null, second = null;
            Dest dest = null;
            using (DanteTestBed.Browse())
            {
                Devices.DeviceCreated += onCreated;
                try
                {
                    DanteNetwork.AddDevice("Nom-Dev", 2, 1);
                    DanteTestBed.WaitFor(() => created.Any(d => d.Names.BrowsedName == "Nom-Dev"), "the routing device");
                    RoutingDevice device = created.First(d => d.Names.BrowsedName == "Nom-Dev");
                    DanteTestBed.WaitFor(() => device.State == DeviceState.Active && device.DeviceTxChannels.HasObtainedChannels && device.DeviceRxChannels.HasObtainedChannels, "the channels");
                    first = new Source { TxChannel = device.DeviceTxChannels.GetChannelByIndex(0) };
                    second = new Source { TxChannel = device.DeviceTxChannels.GetChannelByIndex(1) };
                    dest = new Dest { RxChannel = device.DeviceRxChannels.GetChannelByIndex(0) };
                    Assert.True(DanteIoRegistry.Instance.Sources.Register(first, BackIn));
                    Assert.True(DanteIoRegistry.Instance.Sources.Register(second, HereIn2));
                    Assert.True(DanteIoRegistry.Instance.Dests.Register(dest, Fill));
                    DanteAudioSlotAssignmentRegistry.Sources.Assign(new TerminalSlot(terminal, 1), first);
                    DanteAudioSlotAssignmentRegistry.Sources.Assign(new TerminalSlot(terminal, 2), second);
                    var streams = new[] { 1, 2 }.Select(slot => new StreamOut { Tx = new TerminalSpecifier(terminal, (short)slot, DanteCommunicationsProtocol.Instance, BackBox.Address) }).ToArray();
                    var nominatorType = typeof(DanteIoRegistry).Assembly.GetType("PRIRORA.DanteRouting.DanteAudioSignalStreamsNominator", true);
                    var nominator = (INominatesStreams)typeof(PRIRORA.UtilsLib.Singleton<>).MakeGenericType(nominatorType).GetProperty("Instance").GetValue(null);

                    Assert.Null(nominator.NominateStream(streams, Fill.Address));

                    Assert.True(DanteNetwork.Subscribe("Nom-Dev", "01", "Nom-Dev", "02"));
                    Assert.Same(streams[1], nominator.NominateStream(streams, Fill.Address));
                    Assert.True(dest.IsSubscribedToSource(second));
                    Assert.False(dest.IsSubscribedToSource(first));
                }
                finally
                {
                    Devices.DeviceCreated -= onCreated;
                    DanteAudioSlotAssignmentRegistry.Sources.DeregisterAllAssignmentsAtTerminal(terminal);
                    foreach (var source in new[] { first, second }.Where(s => s != null))
                        DanteIoRegistry.Instance.Sources.Deregister(source);
                    if (dest != null)
                        DanteIoRegistry.Instance.Dests.Deregister(dest);
                    reattach();
                    DanteNetwork.RemoveDevice("Nom-Dev");
                    DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Nom-Dev") == null, "the device gone");
                }
            }
        }
    }
}
