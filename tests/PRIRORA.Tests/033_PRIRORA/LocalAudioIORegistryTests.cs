using System;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using Xunit;

namespace PRIRORA.Tests.ConsoleIO
{
    /// <summary>
    /// The console's slot I/O registry for audio: a slot range of DSP outputs and inputs is registered as a
    /// slot under its sub host with an audio I/O per point, a component per leg, handed to the DSP I/O
    /// registry with the affinity of each pair; the I/O follows its point's legs. The sub host lookup is the
    /// program's shared one, made on the node's local host as the trigger registry's tests make it.
    /// </summary>
    public class LocalAudioIORegistryTests
    {
        private sealed class TestPoint : IDspSource, IDspDest
        {
            private int legs;

            public TestPoint(int index, RoutingPoint routingPoint, int legs)
            {
                Index = index;
                RoutingPoint = routingPoint;
                this.legs = legs;
            }

            public int Index { get; }
            public RoutingPoint RoutingPoint { get; }
            public string RouteName => "Point " + Index;
            public ILabelsFormat FormatLabeller => null;
            public int NumLegs() => legs;
            public event EventHandler<LegsConfigChangeEventArgs> NumLegsChanged;
            public bool GetDspOutputSlot(out int outputSlot, int leg = 0) { outputSlot = Index + leg; return true; }
            public event EventHandler<DspSlotEventArgs> OutputSlotChanged { add { } remove { } }
            public bool MakeInputRoute(int inputSlot, int leg = 0) => true;
            public bool ClearInputRoute(int leg = 0) => true;

            public void ChangeLegs(int count, LegsConfigChangeStyle style)
            {
                legs = count;
                NumLegsChanged?.Invoke(this, new LegsConfigChangeEventArgs(count, style));
            }
        }

        private static Address SlotAddress(int slotIndex)
        {
            return SubHostLookup.Instance.GetSubHost(SubHostID.EffectsRack).Address.CreateNested((ushort)slotIndex, IoStyle.Input);
        }

        [Fact]
        public void DspRangeIsRegisteredWithAComponentPerLegAndFollowsItsLegs()
        {
            LocalTriggerIORegistryTests.Registry();
            DomainsManager domains = NetManager.Instance.Domains;
            var output = new TestPoint(3302, RoutingPoint.Source, 2);
            var input = new TestPoint(3303, RoutingPoint.Destination, 2);
            var range = new AudioSlotIORange(SubHostID.EffectsRack, 3302)
            {
                Sources = new IDspSource[] { output },
                Dests = new IDspDest[] { input },
                Pairs = new[] { new SourceDestPair(output, input) },
            };
            try
            {
                LocalAudioIORegistry.Instance.Register(range);

                var sourceIo = Assert.IsType<Io>(DspIoRegistry.Instance.Sources.GetDomain(output));
                var destIo = Assert.IsType<Io>(DspIoRegistry.Instance.Dests.GetDomain(input));
                Assert.Equal(Signals.Audio, sourceIo.CarriedSignals);
                Assert.Contains(sourceIo, domains.GetSubDomains(SlotAddress(3302)));
                Assert.Equal(2, domains.GetSubDomains(sourceIo.Address).Count());
                Assert.Same(destIo, domains.AffinityRegistry.Lookup(sourceIo.Address));

                // A resized source keeps its I/O and gains a component; a rebuilt input gets the new count.
                output.ChangeLegs(3, LegsConfigChangeStyle.Resized);
                input.ChangeLegs(1, LegsConfigChangeStyle.Rebuilt);

                Assert.Same(sourceIo, DspIoRegistry.Instance.Sources.GetDomain(output));
                Assert.Equal(3, domains.GetSubDomains(sourceIo.Address).Count());
                Assert.Single(domains.GetSubDomains(destIo.Address));
            }
            finally
            {
                DspIoRegistry.Instance.Sources.Deregister(output);
                DspIoRegistry.Instance.Dests.Deregister(input);
                domains.Deregister(SlotAddress(3302));
            }
        }
    }
}
