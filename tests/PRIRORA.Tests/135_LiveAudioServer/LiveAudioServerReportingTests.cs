using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using LiveAudioServer;
using PRIRORA.AssignerLib;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    public class LiveAudioServerReportingTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static Assigner TheAssigner()
        {
            lock (typeof(Assigner))
                return Assigner.TheAssigner ?? new TestAssigner();
        }

        private static readonly Assembly Part = typeof(NameOptions).Assembly;

        /// <summary>One Dante dual-domain device whose usage the test sets.</summary>
        private sealed class TestDevice : IReportsDualDomainDeviceResourcesUsage, IProvidesResourcesUsageReportersForAggregation
        {
            public ResourcesUsage Usage { get; private set; } = ResourcesUsage.None;

            public event EventHandler UsageChanged;

            public HostID DeviceHostId => new HostID(0x135135);

            public uint MaximumBandwidth => 64;

            public IEnumerable<IReportsDualDomainDeviceResourcesUsage> Reporters => new[] { this };

            public void Use(SignalFlows direction, uint channels, uint maximum)
            {
                var byDirection = new Dictionary<SignalFlows, BandwidthUsage> { { direction, new BandwidthUsage(channels, maximum) } };
                Usage = (ResourcesUsage)typeof(ResourcesUsage)
                    .GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { byDirection.GetType() }, null)
                    .Invoke(new object[] { byDirection });
                UsageChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private static List<ValueEventArgs> Show(string function)
        {
            var displayed = new List<ValueEventArgs>();
            var control = new EventAssignerControl("LiveAudioServerReportingTests." + function, AssignerRegularity.PerConsole, 0, 0);
            control.DisplayChanged += (s, e) => { lock (displayed) displayed.Add(e); };
            TheAssigner().AssignById(control, new FunctionId("DualDomainRoutingReporting." + function, AssignerRegularity.PerConsole, 0, 0));
            return displayed;
        }

        private static int? LastInt(List<ValueEventArgs> displayed, int expected)
        {
            var watch = Stopwatch.StartNew();
            int? last = null;
            do
            {
                lock (displayed)
                    last = displayed.OfType<IntValueEventArgs>().Select(e => (int?)e.IntValue).LastOrDefault();
                if (last == expected)
                    break;
                Thread.Sleep(10);
            }
            while (watch.ElapsedMilliseconds < 5000);
            return last;
        }

        /// <summary>
        /// The bootstrap component imports the allocated usage functions, one per Dante direction under
        /// the ids the clients look up (DanteTx, DanteRx); each shows the channels in use of its own
        /// direction as the devices' usage changes.
        /// </summary>
        [Fact]
        public void TheAllocatedUsageOfEachDanteDirectionIsShownUnderItsOwnFunction()
        {
            TheAssigner();
            var device = new TestDevice();
            var catalog = new TypeCatalog(
                Part.GetType("LiveAudioServer.ServerInitComponentsLoader"),
                Part.GetType("LiveAudioServer.AllocatedUsageFunctions"),
                typeof(AggregatedAllocatedResourcesUsageReporter));
            using (var container = new CompositionContainer(catalog))
            {
                container.ComposeExportedValue<IProvidesResourcesUsageReportersForAggregation>(device);
                Assert.Single(container.GetExportedValues<PRIRORA.UtilsLib.Composition.IServerBootstrapComponent>());

                var tx = Show("DanteTx.AllocatedUsage");
                var rx = Show("DanteRx.AllocatedUsage");
                device.Use(SignalFlows.Tx, 3, 64);
                Assert.Equal(3, LastInt(tx, 3));

                device.Use(SignalFlows.Rx, 5, 64);
                Assert.Equal(5, LastInt(rx, 5));
                Assert.Equal(0, LastInt(tx, 0));
            }
        }

        private sealed class TestOfflineDevices : IConfiguresOfflineDevices, IAppliesOfflineDevicesSettings
        {
            public int Deletions;
            public List<OfflineDeviceSettingsCollection> Applied = new List<OfflineDeviceSettingsCollection>();

            public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations => new ISpecifiesOfflineDevice[0];
            public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver) => throw new NotSupportedException();
            public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid) => throw new NotSupportedException();
            public ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed = null) => throw new NotSupportedException();
            public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver) => throw new NotSupportedException();
            public ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification, Capabilities danteDeviceCapabilities = null) => throw new NotSupportedException();
            public bool Reconfigure(ushort configUid, Capabilities capabilities) => throw new NotSupportedException();
            public bool ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver) => throw new NotSupportedException();
            public bool DeassignConfiguration(ushort configUid) => throw new NotSupportedException();
            public bool DeleteConfiguration(ushort configUid) => throw new NotSupportedException();
            public void DeleteAllConfigurations() => Deletions++;
            public event EventHandler<ConfigurationEventArgs> ConfigurationAdded { add { } remove { } }
            public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted { add { } remove { } }
            public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated { add { } remove { } }
            public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged { add { } remove { } }
            public event EventHandler ConfigurationCollectionChanged { add { } remove { } }
            public ISpecifiesOfflineDevice ApplySettings(OfflineDeviceSettings offlineDeviceSettings) => throw new NotSupportedException();
            public void ApplySettings(OfflineDeviceSettingsCollection settings) => Applied.Add(settings);
        }

        /// <summary>
        /// The offline Dante devices snapshotter: clearing the project deletes every offline device
        /// configuration; a snapshot with devices is applied, an empty one leaves the devices alone.
        /// </summary>
        [Fact]
        public void OfflineDanteDevicesAreClearedAndOnlyANonEmptySnapshotIsApplied()
        {
            var devices = new TestOfflineDevices();
            var catalog = new TypeCatalog(Part.GetType("LiveAudioServer.OfflineDanteDevicesSnapshotter"), typeof(OfflineDeviceSettingsExporter));
            using (var container = new CompositionContainer(catalog))
            {
                container.ComposeExportedValue<IConfiguresOfflineDevices>(devices);
                container.ComposeExportedValue<IAppliesOfflineDevicesSettings>(devices);
                var snapshotter = (ISnapshotable<OfflineDeviceSettingsCollection>)container.GetExports(
                    new ImportDefinition(d => d.ContractName.EndsWith("OfflineDanteDevicesSnapshotter"), null, ImportCardinality.ExactlyOne, false, false))
                    .Single().Value;

                snapshotter.ClearSnapshotableData();
                Assert.Equal(1, devices.Deletions);

                Assert.True(snapshotter.LoadSnapshot(new OfflineDeviceSettingsCollection(new OfflineDeviceSettings[0])));
                Assert.Empty(devices.Applied);
                var snapshot = new OfflineDeviceSettingsCollection(new[] { new OfflineDeviceSettings(null, false) });
                Assert.True(snapshotter.LoadSnapshot(snapshot));
                Assert.Same(snapshot, devices.Applied.Single());
            }
        }
    }
}
