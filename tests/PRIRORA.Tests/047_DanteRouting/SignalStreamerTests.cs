using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Reflection;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.Tests.DanteDotNet;
using Xunit;
using static PRIRORA.Tests.RoutingEngine.RoutingFixture;
using DeviceState = SolteRen.Routing.DeviceState;

namespace PRIRORA.Tests.DanteRouting
{
    /// <summary>
    /// The Dante audio streamer (the IStreamsSignalTypes that RoutingEngine's streamer registry imports): starting
    /// an internal stream from a Dante source to a Dante dest subscribes the dest's receive channel to the source's
    /// transmit channel on the Dante network; stopping it clears that subscription, and only for the source it has.
    /// </summary>
    [Collection("Routing engine")]
    public class SignalStreamerTests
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
        public void Starting_a_stream_subscribes_the_dest_to_the_source_and_stopping_it_clears_it()
        {
            _ = ReinitialiserBed.Reinitialiser;
            var instanceField = typeof(DanteAudioSignalStreamer).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
            object previousInstance = instanceField.GetValue(null);
            var created = new ConcurrentQueue<RoutingDevice>();
            EventHandler<RoutingDeviceEventArgs> onCreated = (sender, e) => created.Enqueue(e.RoutingDevice);
            var reattach = ReinitialiserBed.DetachSubscriptionTracker();
            Source first = null, second = null;
            Dest dest = null;
            using (DanteTestBed.Browse())
            {
                Devices.DeviceCreated += onCreated;
                try
                {
                    var streamer = new CompositionContainer(new TypeCatalog(typeof(DanteAudioSignalStreamer)))
                        .GetExportedValue<IStreamsSignalTypes>();
                    DanteNetwork.AddDevice("Str-Dev", 2, 1);
                    DanteTestBed.WaitFor(() => created.Any(d => d.Names.BrowsedName == "Str-Dev"), "the routing device");
                    RoutingDevice device = created.First(d => d.Names.BrowsedName == "Str-Dev");
                    DanteTestBed.WaitFor(() => device.State == DeviceState.Active && device.DeviceTxChannels.HasObtainedChannels && device.DeviceRxChannels.HasObtainedChannels, "the channels");
                    first = new Source { TxChannel = device.DeviceTxChannels.GetChannelByIndex(0) };
                    second = new Source { TxChannel = device.DeviceTxChannels.GetChannelByIndex(1) };
                    dest = new Dest { RxChannel = device.DeviceRxChannels.GetChannelByIndex(0) };
                    Assert.True(DanteIoRegistry.Instance.Sources.Register(first, BackIn));
                    Assert.True(DanteIoRegistry.Instance.Sources.Register(second, HereIn2));
                    Assert.True(DanteIoRegistry.Instance.Dests.Register(dest, Fill));
                    var host = Fill.Address.HostID;

                    Assert.Equal(Result.Ok, streamer.ConfigureInternal(StateChange.Start, new InternalStream(host, host, Signals.Audio, HereIn2.Address, Fill.Address)));
                    DanteTestBed.WaitFor(() => dest.IsSubscribedToSource(second), "the subscription");
                    Assert.False(dest.IsSubscribedToSource(first));

                    Assert.Equal(Result.DisconnectedRoute, streamer.ConfigureInternal(StateChange.Stop, new InternalStream(host, host, Signals.Audio, BackIn.Address, Fill.Address)));
                    Assert.Equal(Result.Ok, streamer.ConfigureInternal(StateChange.Stop, new InternalStream(host, host, Signals.Audio, HereIn2.Address, Fill.Address)));
                    DanteTestBed.WaitFor(() => !dest.IsSubscribed(), "the subscription cleared");
                }
                finally
                {
                    Devices.DeviceCreated -= onCreated;
                    foreach (var source in new[] { first, second }.Where(s => s != null))
                        DanteIoRegistry.Instance.Sources.Deregister(source);
                    if (dest != null)
                        DanteIoRegistry.Instance.Dests.Deregister(dest);
                    reattach();
                    instanceField.SetValue(null, previousInstance);
                    DanteNetwork.RemoveDevice("Str-Dev");
                    DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Str-Dev") == null, "the device gone");
                }
            }
        }
    }
}
