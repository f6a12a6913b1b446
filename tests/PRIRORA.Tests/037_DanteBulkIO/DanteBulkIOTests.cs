using System;
using System.Collections.Generic;
using PRIRORA.ConsoleIO;
using PRIRORA.DanteBulkIO;
using PRIRORA.DanteBulkIO.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.RoutingEngine;
using Xunit;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.Tests.DanteBulkIO
{
    /// <summary>
    /// DanteBulkIO's virtual tie line route reporters on the routing engine of the routing tests: this
    /// node's own host (the console) gets the Live Dante Expansion's tie line sub host (tie lines 2 and
    /// 5) and a sub host with two Blacklight bridge tie line slots, which the bridge tie line addresses
    /// the audio server provides name, one per bridge port.
    /// </summary>
    public class DanteBulkIOTests
    {
        /// <summary>The bridge tie line addresses by port index, as the audio server provides them.</summary>
        private sealed class BridgeVtlAddresses : IProvidesBlacklightBridgeVtlAddresses
        {
            public HashSet<Address> this[int index]
            {
                get { return new HashSet<Address> { index == 0 ? BridgeSlot1.Address : BridgeSlot2.Address }; }
            }
        }

        private static readonly Slot BridgeSlot1;
        private static readonly Slot BridgeSlot2;
        private static readonly Component BridgeVtl;
        private static readonly Component LdeVtl2;
        private static readonly Component LdeVtl5;

        static DanteBulkIOTests()
        {
            RoutingFixture.Router.ToString();
            var here = (Host)NetManager.Instance.Domains.GetDomain(new Address(NetManager.Instance.LocalId));
            var lde = RoutingFixture.LocalSubHost(here, (ushort)SubHostIdExtensions.LdeVirtualTieLinesSubHostID, "LDE VTLs");
            var ldeSlot = new Slot(lde, 1, "1");
            LdeVtl2 = new Component(new Io(ldeSlot, 2, IoStyle.Destination, "VTL 2", Signals.Audio, 1), 1, "1", Signals.Audio, 1);
            LdeVtl5 = new Component(new Io(ldeSlot, 5, IoStyle.Destination, "VTL 5", Signals.Audio, 1), 1, "1", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(ldeSlot);
            var bridge = RoutingFixture.LocalSubHost(here, (ushort)SubHostID.Blacklight, "Bridge VTLs");
            BridgeSlot1 = new Slot(bridge, 1, "1");
            BridgeSlot2 = new Slot(bridge, 2, "2");
            BridgeVtl = new Component(new Io(BridgeSlot1, 1, IoStyle.Destination, "VTLs", Signals.Audio, 1), 1, "1", Signals.Audio, 1);
            new Component(new Io(BridgeSlot2, 1, IoStyle.Destination, "VTLs", Signals.Audio, 1), 1, "1", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(BridgeSlot1, BridgeSlot2);
        }

        [Fact]
        public void BridgeVtlRoutesReporterOfAPortReportsItsRoutedTieLinesAndAnnouncesTheirChanges()
        {
            var reporters = new BlacklightBridgeVtlRoutesReporterCollection(new BridgeVtlAddresses());
            var port1 = reporters[AssignerRegularity.PerBlacklightCard.ToIndex(1)];
            var port2 = reporters[AssignerRegularity.PerBlacklightCard.ToIndex(2)];
            int outputChanges = 0, inputChanges = 0, otherPortChanges = 0;
            port1.OutputRoutesChanged += (sender, e) => outputChanges++;
            port1.InputRoutesChanged += (sender, e) => inputChanges++;
            port2.OutputRoutesChanged += (sender, e) => otherPortChanges++;

            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(RoutingFixture.HereIn1, BridgeVtl));
            try
            {
                Assert.Equal(new[] { BridgeVtl.Address }, port1.AddressesOfRoutedBlacklightBridgeOutputVtls);
                Assert.Empty(port1.AddressesOfRoutedBlacklightBridgeInputVtls);
                Assert.Empty(port2.AddressesOfRoutedBlacklightBridgeOutputVtls);
                Assert.Equal(1, outputChanges);
                Assert.Equal(0, inputChanges);
                Assert.Equal(0, otherPortChanges);
            }
            finally
            {
                RoutingFixture.Router.RoutingServer.UnmakeRoutes(RoutingFixture.HereIn1.Address, BridgeVtl.Address, "test");
            }

            Assert.Empty(port1.AddressesOfRoutedBlacklightBridgeOutputVtls);
            Assert.Equal(2, outputChanges);
        }

        [Fact]
        public void HighestRoutedLdeVtlNumberFollowsTheRoutesOfTheConsolesLdeTieLines()
        {
            var reporter = new HighestRoutedLdeVtlNumberReporter();
            int changes = 0;
            reporter.NumberOfHighestRoutedLdeVtlChanged += (sender, e) => changes++;
            Assert.Null(reporter.NumberOfHighestRoutedLdeVtl);

            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(RoutingFixture.HereIn1, LdeVtl2));
            try
            {
                Assert.Equal((ushort?)2, reporter.NumberOfHighestRoutedLdeVtl);
                Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(RoutingFixture.HereIn2, LdeVtl5));
                try
                {
                    Assert.Equal((ushort?)5, reporter.NumberOfHighestRoutedLdeVtl);
                }
                finally
                {
                    RoutingFixture.Router.RoutingServer.UnmakeRoutes(RoutingFixture.HereIn2.Address, LdeVtl5.Address, "test");
                }

                Assert.Equal((ushort?)2, reporter.NumberOfHighestRoutedLdeVtl);
            }
            finally
            {
                RoutingFixture.Router.RoutingServer.UnmakeRoutes(RoutingFixture.HereIn1.Address, LdeVtl2.Address, "test");
            }

            Assert.Null(reporter.NumberOfHighestRoutedLdeVtl);
            Assert.Equal(4, changes);
        }
        /// <summary>The bridge tie lines of port 1 on the slot of the second remote MADI pair (slot 18), as the audio server provides them.</summary>
        private sealed class RemotePairVtlAddresses : IProvidesBlacklightBridgeVtlAddresses
        {
            public HashSet<Address> this[int index]
            {
                get { return index == 0 ? new HashSet<Address> { RemotePairVtl.Value.Item1.Address } : new HashSet<Address>(); }
            }
        }

        private static readonly Lazy<Tuple<Slot, Component>> RemotePairVtl = new Lazy<Tuple<Slot, Component>>(() =>
        {
            var here = (Host)NetManager.Instance.Domains.GetDomain(new Address(NetManager.Instance.LocalId));
            var slot = new Slot(RoutingFixture.LocalSubHost(here, (ushort)SubHostID.Blacklight, "Bridge VTLs"), 18, "18");
            var vtl = new Component(new Io(slot, 3, IoStyle.Destination, "VTLs", Signals.Audio, 1), 1, "1", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(slot);
            return Tuple.Create(slot, vtl);
        });

        [Fact]
        public void HighestRoutedBridgeVtlNumberCountsTheRemoteMadiPairsChannels()
        {
            object viewerBefore = PRIRORA.Tests.LocalIOGenericControl.InternalIOBootstrapTests.ProgramSettings();
            var rate = typeof(PRIRORA.IODevice.SampleRateStatus).GetProperty("SampleRate");
            var rateBefore = rate.GetValue(ConsoleSampleRateStatus.Instance);
            rate.SetValue(ConsoleSampleRateStatus.Instance, (SampleRate?)SampleRate.Rate48000);
            var vtl = RemotePairVtl.Value.Item2;
            try
            {
                var manager = new HighestRoutedBlacklightBridgeVtlNumberReporterManager(new BlacklightBridgeVtlRoutesReporterCollection(new RemotePairVtlAddresses()));
                var source = manager.GetReporter(1, SignalFlows.Source);
                var dest = manager.GetReporter(1, SignalFlows.Destination);
                Assert.Null(source.NumberOfHighestRoutedVtl);

                Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(RoutingFixture.HereIn1, vtl));
                try
                {
                    // The second remote pair's channels follow the first's 64 at 48 kHz.
                    Assert.Equal((ushort?)(64 + 3), source.NumberOfHighestRoutedVtl);
                    Assert.Null(dest.NumberOfHighestRoutedVtl);
                }
                finally
                {
                    RoutingFixture.Router.RoutingServer.UnmakeRoutes(RoutingFixture.HereIn1.Address, vtl.Address, "test");
                }

                Assert.Null(source.NumberOfHighestRoutedVtl);
            }
            finally
            {
                rate.SetValue(ConsoleSampleRateStatus.Instance, rateBefore);
                PRIRORA.Tests.LocalIOGenericControl.InternalIOBootstrapTests.ViewerField.SetValue(null, viewerBefore);
            }
        }
    }
}
