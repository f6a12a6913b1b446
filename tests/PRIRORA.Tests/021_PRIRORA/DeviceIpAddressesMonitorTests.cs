using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.BridgeDevice;
using PRIRORA.DualDomainRouting;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using Xunit;
using BridgeDeviceDriver = PRIRORA.BlacklightIIBridge.Driver.DeviceDriver;

namespace PRIRORA.Tests.BridgeDevice
{
    /// <summary>
    /// A configured device whose configuration moves it to another TDM port is shown by the new
    /// port's functions alone: the old port's IP addresses and PSU statuses functions let it go.
    /// </summary>
    [Collection("Console")]
    public class DeviceIpAddressesMonitorTests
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

        /// <summary>The configuration stored for one device index, on a port that a test may change.</summary>
        private sealed class Configurations : IProvidesDualDomainDevices, IChecksDetectedDevices
        {
            private readonly ushort index;

            public Configurations(ushort index, int port)
            {
                this.index = index;
                Port = port;
            }

            public DanteDeviceDriver Device;
            public int Port;

            public bool CheckDevice(DanteDeviceDriver danteDevice) => danteDevice.IndexOnHost == index;

            public ISpecifiesDualDomainDevice GetConfigurationAtTdmPortNumber(int tdmPortNumber) => null;

            public ISpecifiesDualDomainDevice GetConfigurationOfDevice(string deviceName) =>
                Device != null && Device.Name == deviceName ? new Configuration { DeviceName = deviceName, TdmPortNumber = Port } : null;

            public event EventHandler ConfigurationChanged;
        }

        private sealed class Detector : ConfiguredDeviceDetector
        {
            public Detector(Configurations configurations) : base(configurations, DanteDevicesHost.Instance, configurations) { }
        }

        private sealed class IpAddressesMonitor : DeviceIpAddressesMonitor<Configuration>
        {
            public IpAddressesMonitor(ConfiguredDeviceDetector detector) : base(detector, "H021.MovedIpAddresses") { }
        }

        private sealed class PsuStatusesMonitor : DevicePsuStatusesMonitor<Configuration>
        {
            public PsuStatusesMonitor(ConfiguredDeviceDetector detector) : base(detector, "H021.MovedPsuStatuses") { }
        }

        private static int s_next;

        private static List<ValueEventArgs> Displays(string name, int port, List<PrepareEventArgs> prepared)
        {
            var displayed = new List<ValueEventArgs>();
            var control = new EventAssignerControl("DeviceIpAddressesMonitorTests." + Interlocked.Increment(ref s_next), AssignerRegularity.PerConsole, 0, 0);
            control.DisplayChanged += (s, e) => displayed.Add(e);
            control.PrepareChanged += (s, e) => prepared.Add(e);
            TheAssigner().AssignById(control, new FunctionId(name, AssignerRegularity.PerBlacklightCard, port, 0));
            return displayed;
        }

        [Fact]
        public void A_device_moved_to_another_port_is_no_longer_shown_by_its_old_ports_functions()
        {
            TheAssigner();
            Assert.True(PRIRORA.Tests.BlacklightIIBridgeDriver.BlacklightIIBridgeDriverTests.composed.Value);
            const ushort index = 122;
            var configurations = new Configurations(index, 2);
            var detector = new Detector(configurations);
            new IpAddressesMonitor(detector);
            new PsuStatusesMonitor(detector);
            var oldIpPrepared = new List<PrepareEventArgs>();
            var oldIpAddresses = Displays("H021.MovedIpAddresses", 2, oldIpPrepared);
            var oldPsuPrepared = new List<PrepareEventArgs>();
            Displays("H021.MovedPsuStatuses", 2, oldPsuPrepared);
            var newPsuPrepared = new List<PrepareEventArgs>();
            Displays("H021.MovedPsuStatuses", 1, newPsuPrepared);

            var driver = (BridgeDeviceDriver)new DeviceBuilder(DanteDevicesHost.Instance).GetOrBuildDevice(
                index, GlobalDanteDeviceDriversFactory.Instance, typeof(BridgeDeviceDriver), DeviceOrigin.Forced);
            configurations.Device = driver;
            using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
                Assert.True(driver.IntegrateIntoEnvironment(environment));
            // A name of its own, so the detector's lookup by name finds none of the devices other tests host.
            driver.Name = "H021.MovedDevice";
            Assert.Equal(OutputValidity.OutputValid, oldPsuPrepared.Last().OutputValid);
            Assert.NotNull(((StringListValueEventArgs)oldIpAddresses.Last()).StringListValue);

            try
            {
                configurations.Port = 1;
                detector.HandleDualDomainConfigChanged(configurations.GetConfigurationOfDevice(driver.Name));

                Assert.Equal(OutputValidity.OutputValid, newPsuPrepared.Last().OutputValid);
                Assert.Equal(OutputValidity.OutputInvalid, oldPsuPrepared.Last().OutputValid);
                Assert.Null(((StringListValueEventArgs)oldIpAddresses.Last()).StringListValue);
            }
            finally
            {
                DanteDevicesHost.Instance.HostedDevices.Remove(driver, DeviceCollection.RemovalPolicy.Force);
            }
        }
    }
}
