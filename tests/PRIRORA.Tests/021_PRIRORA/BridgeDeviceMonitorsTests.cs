using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.BridgeDevice;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using Xunit;
using BridgeDeviceDriver = PRIRORA.BlacklightIIBridge.Driver.DeviceDriver;

namespace PRIRORA.Tests.BridgeDevice
{
    /// <summary>
    /// The bridge device monitors as a bridge part derives them: a device that the detector finds
    /// configured on a TDM port has its IP addresses and PSU statuses shown by that port's functions,
    /// until it is removed.
    /// </summary>
    [Collection("Console")]
    public class BridgeDeviceMonitorsTests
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

        private sealed class Configuration : ISpecifiesDualDomainDevice
        {
            public string DeviceName { get; set; }
            public int TdmPortNumber { get; set; }
            public ISpecifiesDualDomainChannelsConfiguration DualDomainChannelsInputConfiguration => null;
            public ISpecifiesDualDomainChannelsConfiguration DualDomainChannelsOutputConfiguration => null;
        }

        /// <summary>The configurations stored for one device index: any name of it has the port's configuration.</summary>
        private sealed class Configurations : IProvidesDualDomainDevices, IChecksDetectedDevices
        {
            private readonly ushort index;
            private readonly int port;

            public Configurations(ushort index, int port)
            {
                this.index = index;
                this.port = port;
            }

            public DanteDeviceDriver Device;

            public bool CheckDevice(DanteDeviceDriver danteDevice) => danteDevice.IndexOnHost == index;

            public ISpecifiesDualDomainDevice GetConfigurationAtTdmPortNumber(int tdmPortNumber) => null;

            public ISpecifiesDualDomainDevice GetConfigurationOfDevice(string deviceName) =>
                Device != null && Device.Name == deviceName ? new Configuration { DeviceName = deviceName, TdmPortNumber = port } : null;

            public event EventHandler ConfigurationChanged;
        }

        private sealed class Detector : ConfiguredDeviceDetector
        {
            public Detector(Configurations configurations) : base(configurations, DanteDevicesHost.Instance, configurations) { }
        }

        private sealed class IpAddressesMonitor : DeviceIpAddressesMonitor<Configuration>
        {
            public IpAddressesMonitor(ConfiguredDeviceDetector detector) : base(detector, "H021.IpAddresses") { }
        }

        private sealed class PsuStatusesMonitor : DevicePsuStatusesMonitor<Configuration>
        {
            public PsuStatusesMonitor(ConfiguredDeviceDetector detector) : base(detector, "H021.PsuStatuses") { }
        }

        private static int s_next;

        private static List<ValueEventArgs> Displays(string name, int port, List<PrepareEventArgs> prepared)
        {
            var displayed = new List<ValueEventArgs>();
            var control = new EventAssignerControl("BridgeDeviceMonitorsTests." + Interlocked.Increment(ref s_next), AssignerRegularity.PerConsole, 0, 0);
            control.DisplayChanged += (s, e) => displayed.Add(e);
            control.PrepareChanged += (s, e) => prepared.Add(e);
            TheAssigner().AssignById(control, new FunctionId(name, AssignerRegularity.PerBlacklightCard, port, 0));
            return displayed;
        }

        [Fact]
        public void A_device_configured_on_a_port_is_shown_by_that_ports_functions_until_it_is_removed()
        {
            TheAssigner();
            Assert.True(PRIRORA.Tests.BlacklightIIBridgeDriver.BlacklightIIBridgeDriverTests.composed.Value);
            const ushort index = 121;
            var configurations = new Configurations(index, 2);
            var detector = new Detector(configurations);
            new IpAddressesMonitor(detector);
            new PsuStatusesMonitor(detector);
            var ipPrepared = new List<PrepareEventArgs>();
            var ipAddresses = Displays("H021.IpAddresses", 2, ipPrepared);
            var psuPrepared = new List<PrepareEventArgs>();
            var psuStatuses = Displays("H021.PsuStatuses", 2, psuPrepared);
            var otherPortPrepared = new List<PrepareEventArgs>();
            var otherPort = Displays("H021.PsuStatuses", 1, otherPortPrepared);
            Assert.Equal(OutputValidity.OutputInvalid, psuPrepared.Last().OutputValid);
            Assert.DoesNotContain(ipAddresses, e => e is StringListValueEventArgs list && list.StringListValue != null);

            var driver = (BridgeDeviceDriver)new DeviceBuilder(DanteDevicesHost.Instance).GetOrBuildDevice(
                index, GlobalDanteDeviceDriversFactory.Instance, typeof(BridgeDeviceDriver), DeviceOrigin.Forced);
            configurations.Device = driver;
            using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
                Assert.True(driver.IntegrateIntoEnvironment(environment));

            Assert.True(detector.DeviceIsConfigured(driver));
            // The IP addresses of the device (it has no network connection here, so none) and its two PSUs.
            Assert.Empty(((StringListValueEventArgs)ipAddresses.Last()).StringListValue);
            Assert.Equal(OutputValidity.OutputValid, psuPrepared.Last().OutputValid);
            var statuses = driver.GetDeviceIOCollection(SubHostId.Psu).Inputs
                .Select(psu => psu.DeviceParameters.OfType<SwitchDeviceParameter>().Single()).ToArray();
            Assert.True(statuses[0].ProcessNativeValue((object)true, false));
            Assert.Equal(new[] { true, false }, ((BoolListValueEventArgs)psuStatuses.Last()).BoolListValue);
            Assert.Equal(OutputValidity.OutputInvalid, otherPortPrepared.Last().OutputValid);

            Assert.Equal(DeviceCollection.Result.Success, DanteDevicesHost.Instance.HostedDevices.Remove(driver, DeviceCollection.RemovalPolicy.Force));
            Assert.False(detector.DeviceIsConfigured(driver));
            Assert.Equal(OutputValidity.OutputInvalid, psuPrepared.Last().OutputValid);
            var shown = psuStatuses.Count;
            Assert.True(statuses[1].ProcessNativeValue((object)true, false));
            Assert.Equal(shown, psuStatuses.Count);
        }
    }
}
