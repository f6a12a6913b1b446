using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.GenericControl.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using Xunit;
using Redundancy = PRIRORA.NetworkTypes.IODevice.Redundancy;

namespace PRIRORA.Tests.IODeviceGenericControl
{
    public class RedundancyReporterTests : TraceListener
    {
        private readonly List<string> reports = new List<string>();

        public override void Write(string message) { }

        public override void WriteLine(string message) { }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            lock (reports) reports.Add(eventType + ": " + message);
        }

        private sealed class Card : IHasRedundancy
        {
            public event EventHandler<RedundancyEventArgs> RedundancyChanged;
            public string UserFriendlyName => "Card " + GlobalIndex;
            public string SystemName => "card";
            public int GlobalIndex { get; set; }
            public Redundancy Redundancy { get; private set; }
            public void UpdateRedundancyStatus(RedundancyStatus newRedundancyStatus) => Change(Redundancy.IsEnabled, newRedundancyStatus);

            public void Change(bool enabled, RedundancyStatus status, bool readOnly = false)
            {
                Redundancy = new Redundancy { IsEnabled = enabled, RedundancyStatus = status, IsReadOnly = readOnly };
                RedundancyChanged?.Invoke(this, new RedundancyEventArgs(Redundancy));
            }
        }

        private string[] Reports()
        {
            lock (reports) return reports.ToArray();
        }

        private Card Watched(int index)
        {
            var trace = (TraceSource)typeof(RedundancyReporter).GetField("TraceSource", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            trace.Switch.Level = SourceLevels.Information;
            trace.Listeners.Add(this);
            var card = new Card { GlobalIndex = index };
            new RedundancyReporter(card);
            return card;
        }

        [Fact]
        public void SwitchingRedundancyAndBecomingActiveAreReportedAfterTheFirstState()
        {
            var card = Watched(7001);
            card.Change(false, RedundancyStatus.Dormant);
            Assert.Empty(Reports());

            card.Change(true, RedundancyStatus.Dormant);
            card.Change(true, RedundancyStatus.Active);
            card.Change(true, RedundancyStatus.Dormant);

            Assert.Equal(new[] { "Information: Redundancy has been enabled on Card 7001.", "Warning: Card 7001 has become the active resource in its redundant pair." }, Reports());
        }

        [Fact]
        public void ReadOnlyRedundancyIsNotReportedAsSwitched()
        {
            var card = Watched(7002);
            card.Change(false, RedundancyStatus.Dormant, readOnly: true);
            card.Change(true, RedundancyStatus.Dormant, readOnly: true);

            Assert.Empty(Reports());
        }
    }

    public class ComponentFactoryRegistryTests
    {
        private sealed class Component : IDeviceControlComponent
        {
            public DeviceDriverBase DeviceDriver { get; set; }
        }

        /// <summary>
        /// The registry is process-wide: the device controllers of other tests build from these
        /// factories too.
        /// </summary>
        private sealed class Factory : IBuildsDeviceControlComponent
        {
            public IDeviceControlComponent Build(AssignerRegularity regularity, int regular) => new Component();
        }

        [Fact]
        public void RegisteredFactoriesAreListedInOrder()
        {
            var first = new Factory();
            var second = new Factory();
            DeviceControlComponentFactoryRegistry.Instance.RegisterFactories(first, second);

            var factories = new List<IBuildsDeviceControlComponent>(DeviceControlComponentFactoryRegistry.Instance.Factories);
            Assert.Equal(factories.IndexOf(first) + 1, factories.IndexOf(second));
        }
    }
}
