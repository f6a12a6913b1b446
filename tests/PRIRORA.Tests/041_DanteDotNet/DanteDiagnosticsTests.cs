using System;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Network;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Tests.DanteDotNet;
using SolteRen.ConMon;
using Xunit;
using Client = PRIRORA.DanteDotNet.ConMon.Client;
using DeviceState = SolteRen.Routing.DeviceState;

namespace PRIRORA.Tests.DanteDotNetDiagnostics
{
    [Collection("Console")]
    public class DiagnosticsBootstrapTests
    {
        [Fact]
        public void TheBootstrapPutsTheDanteLevelsIntoTheInterpreter()
        {
            var output = DiagnosticsTestBed.Type("DANTE.Help", "DANTE.Conmon.Help");

            foreach (var level in new[] { "Browsing", "Conmon", "Routing", "Domains", "Runtime" })
                Assert.Contains(level, output);
            foreach (var command in new[] { "STate", "PCHannels", "RXMONitoring", "SEND", "SUBscriptions", "TRACE" })
                Assert.Contains(command, output);
        }
    }

    [Collection("Console")]
    public class BrowsingDiagnosticsTests
    {
        [Fact]
        public void BrowsedDevicesAreListedInNaturalOrderFilteredByName()
        {
            var names = new[] { "Ddn-Diag-Amp10", "Ddn-Diag-Amp2", "Ddn-Other-Desk" };
            DiagnosticsTestBed.Start();
            using (DanteTestBed.Browse())
            {
                try
                {
                    foreach (var name in names)
                        DanteNetwork.AddDevice(name);
                    DanteTestBed.WaitFor(() => names.All(name => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice(name) != null), "the devices browsed");

                    var output = DiagnosticsTestBed.Type("DANTE.Browsing.Devices diag-amp -a");

                    Assert.Contains("Number of devices: 2", output);
                    Assert.True(output.IndexOf("Ddn-Diag-Amp2", StringComparison.Ordinal) < output.IndexOf("Ddn-Diag-Amp10", StringComparison.Ordinal));
                    Assert.DoesNotContain("Ddn-Other-Desk", output);
                }
                finally
                {
                    foreach (var name in names)
                        DanteNetwork.RemoveDevice(name);
                    DanteTestBed.WaitFor(() => names.All(name => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice(name) == null), "the devices gone");
                }
            }
        }

        [Fact]
        public void AListingThatMatchesNoDeviceSaysSo()
        {
            var output = DiagnosticsTestBed.Type("DANTE.Browsing.Devices no-such-device -a");

            Assert.Contains("No devices.", output);
        }

        [Fact]
        public void TheSummaryCountsTheNodesTheBrowserAdded()
        {
            DiagnosticsTestBed.Start();
            using (DanteTestBed.Browse())
            {
                try
                {
                    DanteNetwork.AddDevice("Ddn-Diag-Counted");
                    DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Ddn-Diag-Counted") != null, "the device browsed");

                    var output = DiagnosticsTestBed.Type("DANTE.Browsing.Summary");

                    Assert.Contains("Dante browsing summary", output);
                    Assert.Contains("ADDS", output);
                    Assert.Contains(DanteAPI.Browser.ActivitySnapshot.NodeAdditionCount.ToString(), output);
                }
                finally
                {
                    DanteNetwork.RemoveDevice("Ddn-Diag-Counted");
                    DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Ddn-Diag-Counted") == null, "the device gone");
                }
            }
        }
    }

    [Collection("Console")]
    public class ConMonDiagnosticsTests
    {
        [Fact]
        public void TheClientStateIsTabulated()
        {
            var output = DiagnosticsTestBed.Type("DANTE.Conmon.STate");

            Assert.Contains(DiagnosticsTestBed.ClientName, output);
            Assert.Contains("Connected", output);
        }

        [Fact]
        public void MonitoringFollowsTheStartAndStopCommands()
        {
            Client client = DiagnosticsTestBed.Client;

            DiagnosticsTestBed.Type("DANTE.Conmon.RXMONitoring.START Status Rx");
            DanteTestBed.WaitFor(() => client.MessagingConfiguration.InboundMonitoringChannels.Contains(ChannelType.Status), "monitoring started");

            DiagnosticsTestBed.Type("DANTE.Conmon.RXMONitoring.STOP Status Rx");
            DanteTestBed.WaitFor(() => !client.MessagingConfiguration.InboundMonitoringChannels.Contains(ChannelType.Status), "monitoring stopped");
        }

        [Fact]
        public void AnUnknownChannelTypeIsRefusedWithTheValidTypes()
        {
            var output = DiagnosticsTestBed.Type("DANTE.Conmon.RXMONitoring.START Bogus Rx", "DANTE.Conmon.RXMONitoring.STOP Bogus Tx");

            Assert.Equal(2, output.Split(new[] { "Invalid channel type." }, StringSplitOptions.None).Length - 1);
            Assert.Contains("ConMon channel types: Control Metering Status", output);
            Assert.DoesNotContain(ChannelType.None, DiagnosticsTestBed.Client.MessagingConfiguration.InboundMonitoringChannels);
        }
    }

    [Collection("Console")]
    public class RoutingDiagnosticsTests
    {
        [Fact]
        public void ADeviceIsOpenedForRoutingAndClosedAgain()
        {
            DiagnosticsTestBed.Start();
            using (DanteTestBed.Browse())
            {
                try
                {
                    DanteNetwork.AddDevice("Ddn-Diag-Routed");
                    WaitForActiveRoutingDevice("Ddn-Diag-Routed");

                    var opened = DiagnosticsTestBed.Type("DANTE.Routing.OPENRemote Ddn-Diag-Routed");
                    Assert.Contains("Connection to \"Ddn-Diag-Routed\" is now in state: Active.", opened);

                    var requests = DiagnosticsTestBed.Type("DANTE.Routing.REQuests Diag-Routed");
                    Assert.Contains("Ddn-Diag-Routed", requests);

                    var closed = DiagnosticsTestBed.Type("DANTE.Routing.CLOSE Ddn-Diag-Routed");
                    Assert.Contains("Successfully closed connection to \"Ddn-Diag-Routed\".", closed);
                }
                finally
                {
                    DanteNetwork.RemoveDevice("Ddn-Diag-Routed");
                    DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Ddn-Diag-Routed") == null, "the device gone");
                }
            }
        }

        private static void WaitForActiveRoutingDevice(string name)
        {
            DanteTestBed.WaitFor(() => RoutingDevice.GetAllOpenRoutingDevices().Any(device => device.Names.BrowsedName == name && device.State == DeviceState.Active), "the routing device active");
        }

        [Fact]
        public void CommandsOnADeviceWithNoConnectionSaySo()
        {
            var output = DiagnosticsTestBed.Type("DANTE.Routing.CLOSE Ddn-Nobody", "DANTE.Routing.SetClockingStatusPreferredMaster Ddn-Nobody true");

            Assert.Equal(2, output.Split(new[] { "No existing connection to any device with name \"Ddn-Nobody\"." }, StringSplitOptions.None).Length - 1);
        }

        [Fact]
        public void ANegativeRequestLimitIsRefused()
        {
            uint limitBefore = DanteAPI.Devices.RequestLimit;

            var output = DiagnosticsTestBed.Type("DANTE.Routing.SetRequestLimit \"-1\"");

            Assert.Contains("Please specify a number for the request limit.", output);
            Assert.DoesNotContain("Request limit is now", output);
            Assert.Equal(limitBefore, DanteAPI.Devices.RequestLimit);
        }

        [Fact]
        public void ClockingChangesAreRefusedUntilTheDeviceHasReportedItsStatus()
        {
            DiagnosticsTestBed.Start();
            using (DanteTestBed.Browse())
            {
                try
                {
                    DanteNetwork.AddDevice("Ddn-Diag-Clocked");
                    WaitForActiveRoutingDevice("Ddn-Diag-Clocked");

                    var output = DiagnosticsTestBed.Type("DANTE.Routing.SetClockingStatusSyncExternal Ddn-Diag-Clocked true");

                    Assert.Contains("Error: Not accepting requests because initial clocking status has not been established", output);
                }
                finally
                {
                    DanteNetwork.RemoveDevice("Ddn-Diag-Clocked");
                    DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Ddn-Diag-Clocked") == null, "the device gone");
                }
            }
        }
    }

    [Collection("Console")]
    public class DomainsDiagnosticsTests
    {
        [Fact]
        public void TheDomainHandlerStateIsPrinted()
        {
            var output = DiagnosticsTestBed.Type("DANTE.Domains.State");

            Assert.Contains("State is: " + DanteAPI.DomainHandler.State, output);
        }
    }

    public class NetworkAdapterConfigurationDiagnosticsTests
    {
        [Fact]
        public void TheLateProviderBecomesReadyOnceThoughItIsAskedAgain()
        {
            var names = PerNetworkResources<string>.BuildFrom(new[] { "eth0", "eth1" });
            using (var provider = new LateAvailabilityNetworkAdapterConfigurationProvider(names, 50))
            {
                int raised = 0;
                provider.SpecificationBecameReady += (sender, e) => raised++;

                Assert.False(provider.SpecificationIsReady);
                DanteTestBed.WaitFor(() => raised == 1, "the provider ready");
                Assert.True(provider.SpecificationIsReady);
                System.Threading.Thread.Sleep(300);

                Assert.Equal(1, raised);
            }
        }
    }
}
