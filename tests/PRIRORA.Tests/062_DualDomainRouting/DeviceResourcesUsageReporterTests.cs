using System;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.Tests.DanteRouting;
using Xunit;
using static PRIRORA.Tests.RoutingEngine.RoutingFixture;

namespace PRIRORA.Tests.DualDomainRouting
{
    /// <summary>
    /// A device's resources usage reporter on the Dante routes reinitialiser: the bandwidth of the
    /// device's Dante through streams, read again when the reinitialiser tells of a changed routing
    /// resource (the device's slot assignments announced by 238's slot assigner).
    /// </summary>
    [Collection("Routing engine")]
    public class DeviceResourcesUsageReporterTests
    {
        private sealed class DeviceHostId : IProvidesHostId
        {
            public HostID HostId { get; set; }
            public event EventHandler HostIdChanged;
        }

        [Fact]
        public void AnnouncedSlotAssignmentsOfTheDeviceHaveItsUsageReadAgain()
        {
            var reinitialiser = ReinitialiserBed.Reinitialiser;
            var driver = (DanteDeviceDriver)new DeviceBuilder(DanteDevicesHost.Instance).GetOrBuildDevice(
                172, GlobalDanteDeviceDriversFactory.Instance, PRIRORA.Tests.LiveDanteExpansionDriver.LiveDanteExpansionDriverTests.driverType.Value, DeviceOrigin.Forced);
            using (var environment = new PRIRORA.Tests.DanteDrivers.DanteDriverEnvironment())
                Assert.True(driver.IntegrateIntoEnvironment(environment));
            var device = driver.NetHost.Address.HostID;
            var dante = new TerminalSpecifier(new Terminal(device, 2), 1, DanteCommunicationsProtocol.Instance, new Address(device));
            Router.RouteStreamer.RegisterStreamingNode(StaticNodes.BuildNode((Host)NetManager.Instance.Domains.GetDomain(new Address(device)),
                new ThroughStream(device, Signals.Audio, dante, dante)));
            Address announced = Address.FullyMasked;
            EventHandler<RegistrationEventArgs<Address>> onChanged = (sender, e) => announced = e.Item;
            reinitialiser.RoutingResourceChanged += onChanged;
            try
            {
                var reporter = new DeviceResourcesUsageReporter(new DeviceDualDomainRoutesReporter(new DeviceHostId { HostId = device }), reinitialiser);
                Assert.Equal(1u, reporter.Usage.BandwidthUsageByDanteDirection[SignalFlows.Rx].MaximumBandwidth);
                var changes = 0;
                reporter.UsageChanged += (sender, e) => changes++;

                // The node going is not told to the reporter; the device's next announcement is.
                Assert.True(Router.RouteStreamer.DeregisterStreamingNode(device));
                Assert.Equal(1u, reporter.Usage.BandwidthUsageByDanteDirection[SignalFlows.Rx].MaximumBandwidth);

                ReinitialiserBed.Routables.Registered(driver, new PRIRORA.DanteRouting.IDanteAudioSource[0], new PRIRORA.DanteRouting.IDanteAudioDest[0]);

                Assert.Equal(driver.NetHost.Address, announced);
                Assert.Equal(1, changes);
                Assert.Equal(0u, reporter.Usage.BandwidthUsageByDanteDirection[SignalFlows.Rx].MaximumBandwidth);
            }
            finally
            {
                reinitialiser.RoutingResourceChanged -= onChanged;
                Router.RouteStreamer.DeregisterStreamingNode(device);
                Assert.Equal(DeviceCollection.Result.Success, DanteDevicesHost.Instance.HostedDevices.Remove(driver, DeviceCollection.RemovalPolicy.Force));
                driver.Dispose();
            }
        }
    }
}
