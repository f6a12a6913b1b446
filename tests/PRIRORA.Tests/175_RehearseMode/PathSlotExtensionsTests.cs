using System;
using System.Linq;
using System.Reflection;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using Xunit;

namespace PRIRORA.Tests.RehearseMode
{
    /// <summary>
    /// A rehearsal path's record send and return, as the network's domains describe them: the send's
    /// components are paired by position with the return's, and uneven sides are refused.
    /// </summary>
    public class PathSlotExtensionsTests
    {
        private static PairedIOs Pairs(Slot pathSlot)
        {
            var extensions = typeof(PRIRORA.RehearseMode.Recorder).Assembly.GetType("PRIRORA.RehearseMode.PathSlotExtensions");
            try
            {
                var pairs = (Array)extensions.GetMethod("GetPathSendReturnComponentPairs").Invoke(null, new object[] { pathSlot });
                return pairs == null ? null : new PairedIOs(pairs.Cast<object>().ToArray());
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        private sealed class PairedIOs
        {
            public PairedIOs(object[] pairs) { Items = pairs; }
            public object[] Items { get; }
            public Address Output(int i) => (Address)Items[i].GetType().GetProperty("Output").GetValue(Items[i]);
            public Address Input(int i) => (Address)Items[i].GetType().GetProperty("Input").GetValue(Items[i]);
        }

        private static Slot PathSlot(ushort hostId, int sendComponents, int returnComponents)
        {
            var host = new Host(new HostID(hostId), "Rehearsal " + hostId);
            var slot = new Slot(new SubHost(host, 1, "Paths"), 1, "1");
            var send = new Io(slot, 1, IoStyle.Destination, "Record Send", Signals.Audio, 1);
            var ret = new Io(slot, 2, IoStyle.Source, "Record Return", Signals.Audio, 1);
            for (ushort i = 1; i <= sendComponents; i++)
                new Component(send, i, "Send " + i, Signals.Audio, 1);
            for (ushort i = 1; i <= returnComponents; i++)
                new Component(ret, i, "Return " + i, Signals.Audio, 1);
            NetManager.Instance.Domains.Register(host);
            return slot;
        }

        [Fact]
        public void The_record_send_and_return_components_of_a_path_are_paired_by_position()
        {
            var slot = PathSlot(0x5175, 2, 2);
            var send = NetManager.Instance.Domains.GetSubDomains(slot.Address).Single(d => d.Name == "Record Send");
            var ret = NetManager.Instance.Domains.GetSubDomains(slot.Address).Single(d => d.Name == "Record Return");

            var pairs = Pairs(slot);

            Assert.Equal(2, pairs.Items.Length);
            var sends = NetManager.Instance.Domains.GetSubDomains(send.Address).Select(d => d.Address).ToArray();
            var returns = NetManager.Instance.Domains.GetSubDomains(ret.Address).Select(d => d.Address).ToArray();
            Assert.Equal(sends[1], pairs.Output(1));
            Assert.Equal(returns[1], pairs.Input(1));
        }

        [Fact]
        public void A_path_whose_send_and_return_differ_in_size_is_refused_and_one_not_ready_gives_none()
        {
            Assert.Throws<InvalidOperationException>(() => Pairs(PathSlot(0x5176, 2, 1)));
            Assert.Null(Pairs(PathSlot(0x5177, 2, 0)));
        }
    }
}
