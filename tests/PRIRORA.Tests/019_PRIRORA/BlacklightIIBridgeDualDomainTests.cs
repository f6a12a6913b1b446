using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.BlacklightIIBridge.DualDomain;
using PRIRORA.AssignerLib;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Routing.Construction;
using Xunit;
using BridgeDeviceDriver = PRIRORA.BlacklightIIBridge.Driver.DeviceDriver;

namespace PRIRORA.Tests.BlacklightIIBridgeDualDomain
{
    [Collection("Console")]
    public class BlacklightIIBridgeDualDomainTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process; the bridge name functions register with it as they are made.</summary>
        internal static readonly Lazy<Assigner> SharedAssigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return PRIRORA.AssignerLib.Assigner.TheAssigner ?? new TestAssigner(); });

        private sealed class Channels : ISpecifiesDualDomainChannelsConfiguration
        {
            public Channels(ushort offset, ushort count)
            {
                StartingChannelOffset = offset;
                ChannelCount = count;
            }

            public ushort ChannelCount { get; }
            public ushort StartingChannelOffset { get; }
        }

        private sealed class Device : ISpecifiesDualDomainDevice
        {
            public string DeviceName { get; set; }
            public int TdmPortNumber => 1;
            public ISpecifiesDualDomainChannelsConfiguration DualDomainChannelsInputConfiguration => new Channels(0, 8);
            public ISpecifiesDualDomainChannelsConfiguration DualDomainChannelsOutputConfiguration => new Channels(8, 4);
        }

        /// <summary>The bridge configurations, which the Blacklight bridge part (016) exports in the program.</summary>
        [Export(typeof(IProvidesBlacklightBridgeDualDomainDevices))]
        private sealed class BridgeDevices : IProvidesBlacklightBridgeDualDomainDevices
        {
            public static string ConfiguredName;

            public ISpecifiesDualDomainDevice GetConfigurationAtTdmPortNumber(int tdmPortNumber) => null;

            public ISpecifiesDualDomainDevice GetConfigurationOfDevice(string deviceName) =>
                deviceName == ConfiguredName ? new Device { DeviceName = deviceName } : null;

            public event EventHandler ConfigurationChanged;
        }

        private sealed class HostSampleRate : SampleRateStatus
        {
            public HostSampleRate()
            {
                SampleRate = PRIRORA.NetworkTypes.SampleRate.Rate48000;
            }
        }

        /// <summary>This host's environment, which ConsoleIO exports in the program.</summary>
        [Export(typeof(ISpecifiesLocalHostEnvironment))]
        private sealed class LocalHostEnvironment : ISpecifiesLocalHostEnvironment
        {
            public HostID LocalHostId => NetManager.Instance.LocalId;
            public SampleRateStatus SampleRateStatus { get; } = new HostSampleRate();
        }

        /// <summary>
        /// The part's static streams providers, composed as the program composes them, give a configured
        /// Blacklight II bridge the TDM-to-Dante and Dante-to-TDM through streams of its dual-domain ranges
        /// (8 inputs, 4 outputs); a bridge with no configuration gets none.
        /// </summary>
        [Fact]
        public void AConfiguredBridgeGetsThroughStreamsForItsDualDomainRanges()
        {
            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(BlacklightBridgeProtocols).Assembly),
                new TypeCatalog(typeof(BridgeDevices), typeof(LocalHostEnvironment)));
            var providers = new CompositionContainer(catalog).GetExportedValues<IProvidesStaticStreams>().ToArray();
            Assert.Equal(2, providers.Length);
            var provider = providers.Single(p => ReferenceEquals(p.DeviceClassification, DeviceClassification.Instance));
            Assert.Contains(providers, p => ReferenceEquals(p.DeviceClassification, PRIRORA.XLightBridge.Driver.DeviceClassification.Instance));

            Assert.True(PRIRORA.Tests.BlacklightIIBridgeDriver.BlacklightIIBridgeDriverTests.composed.Value);
            var driver = (BridgeDeviceDriver)((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(typeof(BridgeDeviceDriver), DanteDevicesHost.Instance, 41);
            using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
            {
                Assert.True(driver.IntegrateIntoEnvironment(environment));
            }

            BridgeDevices.ConfiguredName = null;
            Assert.Null(provider.GetStaticStreams(driver));

            BridgeDevices.ConfiguredName = driver.NetHost.Name;
            var streams = provider.GetStaticStreams(driver);
            Assert.Equal(12, streams.OfType<ThroughStream>().Count());
            driver.Dispose();
        }

        /// <summary>
        /// Off a console the bridge on each Blacklight port is named after the port; the port's host id
        /// provider finds the host registered under that name.
        /// </summary>
        [Fact]
        public void TheHostIdProviderOfAPortFindsTheBridgeRegisteredUnderThePortsName()
        {
            _ = SharedAssigner.Value;
            Assert.Equal("TALBEREN BRIDGE 2", BlacklightBridgeDeviceNameProvider.GetDeviceName(2));
            var hostIdProvider = BlacklightBridgeHostIdProviders.Instance.GetBlacklightBridgeHostIdProviderByPort(2);
            var changes = 0;
            hostIdProvider.HostIdChanged += (sender, e) => changes++;

            var bridge = new Host(new HostID(0x1871), "TALBEREN BRIDGE 2");
            NetManager.Instance.Domains.Register(bridge);

            Assert.Equal(bridge.Address.HostID, hostIdProvider.HostId);
            Assert.Equal(1, changes);
        }
    }
}
