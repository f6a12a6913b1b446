using System;
using System.Reflection;
using PRIRORA.ConsoleIO;
using PRIRORA.GpiIO;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ConsoleIO
{
    /// <summary>
    /// The console's slot I/O registry for trigger signals: a slot range of GPI or MIDI points is
    /// registered as a slot under its sub host with an I/O domain per point, the points are handed to
    /// the GPI or MIDI I/O registry, and taken away again. The registry and the sub host lookup are the
    /// program's shared instances (made here on the node's local host when nothing made them yet);
    /// each test takes its slot away again.
    /// </summary>
    public class LocalTriggerIORegistryTests
    {
        private sealed class NodeLocalHost : IProvidesLocalHost
        {
            public Host LocalHost { get; set; }
        }

        internal static LocalTriggerIORegistry Registry()
        {
            var manager = Singleton<LocalHostProviderManager>.Instance;
            var formerProvider = manager.LocalHostProvider;
            if (formerProvider == null)
            {
                var localHost = (Host)NetManager.Instance.Domains.GetDomain(new Address(NetManager.Instance.LocalId));
                manager.RegisterLocalHostProvider(new NodeLocalHost { LocalHost = localHost });
            }
            try
            {
                Assert.NotNull(SubHostLookup.Instance.GetSubHost(SubHostID.Event));
            }
            finally
            {
                typeof(LocalHostProviderManager).GetField("localHostProvider", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, formerProvider);
            }

            // MEF makes the shared part through its private constructor.
            return LocalTriggerIORegistry.Instance ?? (LocalTriggerIORegistry)Activator.CreateInstance(typeof(LocalTriggerIORegistry), true);
        }

        internal static Address SlotAddress(int slotIndex)
        {
            return SubHostLookup.Instance.GetSubHost(SubHostID.Event).Address.CreateNested((ushort)slotIndex, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input);
        }

        [Fact]
        public void GpiDestRangeIsRegisteredInItsSlotAndDeregistered()
        {
            var registry = Registry();
            DomainsManager domains = NetManager.Instance.Domains;
            var dest = new GpiSignalDest(3301, 1);
            var range = new TriggerSlotIORange(SubHostID.Event, 3301) { Dests = new IGpiDest[] { dest } };
            try
            {
                registry.RegisterRange(range);

                Domain io = GpiIoRegistry.Instance.Dests.GetDomain(dest);
                Assert.IsType<Io>(io);
                Assert.Same(io, registry.Lookup(dest));
                Assert.IsType<Slot>(domains.GetDomain(SlotAddress(3301)));
                Assert.Contains(io, domains.GetSubDomains(SlotAddress(3301)));
                Assert.Equal(Signals.Gpio, ((Io)io).CarriedSignals);

                registry.DeregisterRange(range);

                Assert.Null(GpiIoRegistry.Instance.Dests.GetDomain(dest));
                Assert.Null(domains.GetDomain(io.Address));
            }
            finally
            {
                domains.Deregister(SlotAddress(3301));
            }
        }

        [Fact]
        public void RangesOfOneSlotShareItsSlotDomain()
        {
            var registry = Registry();
            DomainsManager domains = NetManager.Instance.Domains;
            var dest = new GpiSignalDest(3302, 1);
            var source = new GpiSelriFen(3302, 1);
            try
            {
                registry.RegisterRange(new TriggerSlotIORange(SubHostID.Event, 3302) { Dests = new IGpiDest[] { dest }, SlotName = "first" });
                Domain slot = domains.GetDomain(SlotAddress(3302));

                registry.RegisterRange(new TriggerSlotIORange(SubHostID.Event, 3302) { Sources = new IGpiSource[] { source }, SlotName = "second" });

                Assert.Same(slot, domains.GetDomain(SlotAddress(3302)));
                Assert.Equal("first", slot.Name);
                Assert.Contains(GpiIoRegistry.Instance.Sources.GetDomain(source), domains.GetSubDomains(SlotAddress(3302)));
                Assert.Contains(GpiIoRegistry.Instance.Dests.GetDomain(dest), domains.GetSubDomains(SlotAddress(3302)));
            }
            finally
            {
                domains.Deregister(SlotAddress(3302));
            }
        }

        [Fact]
        public void RangeOfMidiAndGpiPointsCarriesBothSignals()
        {
            var range = new TriggerSlotIORange(SubHostID.Event, 3303)
            {
                Sources = new ITriggerSelriFen[] { new GpiSelriFen(1, 1) },
                Dests = new ITriggerSignalDest[] { new MidiSignalDest(1) },
            };

            Assert.Equal(Signals.Midi | Signals.Gpio, range.SignalType);
            Assert.Equal(Signals.None, new TriggerSlotIORange(SubHostID.Event, 3303).SignalType);
        }

        [Fact]
        public void DeregisteringAPointThatWasNeverRegisteredFails()
        {
            var registry = Registry();
            var range = new TriggerSlotIORange(SubHostID.Event, 3304) { Dests = new IGpiDest[] { new GpiSignalDest(3304, 1) } };

            Assert.Throws<InvalidOperationException>(() => registry.DeregisterRange(range));
        }
    }
}
