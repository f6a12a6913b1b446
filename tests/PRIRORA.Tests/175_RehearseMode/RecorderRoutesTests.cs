using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RehearseMode;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.RoutingEngine;
using Xunit;

namespace PRIRORA.Tests.RehearseMode
{
    /// <summary>
    /// A recorder's rehearse routes: after the start's Init, a recorder on a channel block has that block's rehearsal
    /// slots, and the slot holding a path's record send and return is routed with the recorder's I/O at its position.
    /// </summary>
    [Collection("Routing engine")]
    public class RecorderRoutesTests
    {
        private sealed class RecorderIO : IProvidesRecorderIO
        {
            public SubHost AudioSubHost { get; set; }
            public IEnumerable<Domain> Inputs { get; set; }
            public IEnumerable<Domain> Outputs { get; set; }
            public Domain GetInput(ushort i) => Inputs.ElementAtOrDefault(i);
            public Domain GetOutput(ushort i) => Outputs.ElementAtOrDefault(i);
            public void Dispose() { }
        }

        [Fact]
        public void A_recorder_on_a_channel_block_routes_its_first_slots_send_and_return_and_clears_them()
        {
            RehearsalDomainsTests.Started.Value.ToString();
            var subHost = new SubHost(RoutingFixture.Desk, 0x175, "Rehearse");
            var slot = new Slot(subHost, 1, "1");
            var sources = new Io(slot, 1, IoStyle.Source, "Sources", Signals.Audio, 1);
            var dests = new Io(slot, 2, IoStyle.Destination, "Dests", Signals.Audio, 1);
            var send = new Component(sources, 1, "Send", Signals.Audio, 1);
            var playback = new Component(sources, 2, "Playback", Signals.Audio, 1);
            var record = new Component(dests, 1, "Record", Signals.Audio, 1);
            var ret = new Component(dests, 2, "Return", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(subHost);

            var firstSlot = typeof(Recorder).Assembly.GetType("PRIRORA.RehearseMode.RehearsalSlot", true).GetProperty("All").GetValue(null) is IEnumerable<object> all ? all.First() : null;
            var setPair = firstSlot.GetType().GetMethod("SetPathSendReturnComponentPair");
            setPair.Invoke(firstSlot, new object[] { null, new global::RehearseMode.PairedIO { Output = send.Address, Input = ret.Address } });
            var recorder = new Recorder(new RecorderIO { AudioSubHost = subHost, Inputs = new Domain[] { playback }, Outputs = new Domain[] { record } }, RecorderHostId.None);
            try
            {
                recorder.ChannelBlockId = 1;
                recorder.MakeRoutes();

                Assert.NotNull(RoutingFixture.Find(send, record));
                Assert.NotNull(RoutingFixture.Find(playback, ret));

                recorder.ClearAll();

                Assert.Null(RoutingFixture.Find(send, record));
                Assert.Null(RoutingFixture.Find(playback, ret));
            }
            finally
            {
                recorder.Dispose();
                setPair.Invoke(firstSlot, new object[] { null, null });
                NetManager.Instance.Domains.Deregister(subHost.Address);
            }
        }
    }
}
