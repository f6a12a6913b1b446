using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using Xunit;
using static PRIRORA.Tests.BulkIO.BulkIOFixture;

namespace PRIRORA.Tests.BulkIO
{
    /// <summary>
    /// BulkIO as the program joins it (see <see cref="BulkIOFixture"/>): MADI connectors on the DSP
    /// card, the ports of the MADI port ranges with their net domains, redundancy and lock, the
    /// devices on the ports and the DEVice commands. Each test works on ports of its own.
    /// </summary>
    [Collection("BulkIO")]
    public class BulkIOTests
    {
        /// <summary>Stands in for the DSP card's redundancy switches: records what it is told.</summary>
        private sealed class RecordingRedundancyHardware : IAppliesRedundancyToHardware
        {
            public readonly List<bool[]> Applied = new List<bool[]>();

            public int NumReportedStatuses => 6;

            public int NumSettableStates => 6;

            public bool SetsRedundancyInPairs => true;

            public PrimarySecondaryPortIndicesPair GetPrimarySecondaryPortIndicesPair(int index) =>
                new PrimarySecondaryPortIndicesPair { PrimaryIndex = index - 40, SecondaryIndex = index - 39 };

            public void ApplyRedundantStatesToHardware(bool[] redundantStates) => Applied.Add(redundantStates.ToArray());
        }

        /// <summary>Detects a generic MADI device from a word its control memory holds.</summary>
        private sealed class MarkerDetector : IDetectsDevices
        {
            public const uint Marker = 0xD15C0000;

            public bool TryDetectDevice(uint[] controlMemory, uint offsetIntoMemory, ref Type detectedDeviceType)
            {
                if (controlMemory[offsetIntoMemory] != Marker)
                    return false;
                detectedDeviceType = typeof(GenericMadiAudioDeviceDriver);
                return true;
            }

            public ICreatesDeviceDrivers DeviceFactory =>
                DeviceFactoryRegistry.Instance.Factories.First(factory => factory.SupportedClassifications.Values.Contains(typeof(GenericMadiAudioDeviceDriver)));
        }

        private static Domain Registered(Domain domain) => NetManager.Instance.Domains.GetDomain(domain.Address);

        [Fact]
        public void A_connector_puts_the_card_IO_on_TDM_slots_for_the_sample_rate_and_its_port_domains_follow()
        {
            var connector = MadiConnector.Get(45);
            var domains = Port(2, 4).MadiPortNetDomains;
            var changes = 0;
            EventHandler counted = (sender, e) => changes++;
            connector.ConnectedIOChanged += counted;
            try
            {
                Assert.Equal(64, connector.ConnectedIOCount);
                Assert.Equal(45 * 64, DspCard.Input(45 * 64).ConnectedSlotIndex);
                Assert.Equal(45 * 64 + 63, DspCard.Output(45 * 64 + 63).ConnectedSlotIndex);
                Assert.All(domains.NumberedInputDomains, domain => Assert.True(domain.IsConnected));

                // At double rate a connector carries 32 channels, packed on the bus by that count.
                CardRate.Set(PRIRORA.NetworkTypes.SampleRate.Rate96000);
                Assert.Equal(32, connector.ConnectedIOCount);
                Assert.Equal(1, changes);
                Assert.Equal(45 * 32, DspCard.Input(45 * 64).ConnectedSlotIndex);
                Assert.False(DspCard.Input(45 * 64 + 32).IsConnected);
                Assert.Equal(32, domains.NumberedInputDomains.Count(domain => domain.IsConnected));
                Assert.True(domains.NetSlot.IsConnected);
                Assert.Equal(PRIRORA.NetworkTypes.SampleRate.Rate96000, Port(2, 4).SampleRate);

                // Under the block scheme a sample rate change maps nothing by itself.
                connector.SetTdmScheme(TdmScheme.Block);
                CardRate.Set(PRIRORA.NetworkTypes.SampleRate.Rate48000);
                Assert.Equal(32, connector.ConnectedIOCount);
            }
            finally
            {
                connector.SetTdmScheme(TdmScheme.InterleavedPorts);
                CardRate.Set(PRIRORA.NetworkTypes.SampleRate.Rate48000);
                connector.ConfigureConnectionsToTdmSlots();
                connector.ConnectedIOChanged -= counted;
            }

            Assert.Equal(64, connector.ConnectedIOCount);
            Assert.Equal(64, domains.NumberedInputDomains.Count(domain => domain.IsConnected));
        }

        [Fact]
        public void An_integrated_port_registers_its_slot_channels_and_routables_and_its_names_follow_the_range()
        {
            var domains = Port(2, 3).MadiPortNetDomains;
            Assert.Same(domains.NetSlot, Registered(domains.NetSlot));
            Assert.Equal(Enumerable.Range(1, 64).Select(n => n.ToString()), domains.NumberedInputDomains.Select(domain => domain.Name));
            Assert.Same(domains.InputDomains[5], Registered(domains.InputDomains[5]));
            Assert.Same(domains.OutputDomains[63], Registered(domains.OutputDomains[63]));
            Assert.Same(RoutableDspCardInput.Get(DspCard.Input(44 * 64)), DspIoRegistry.Instance.Sources.GetByAddress(domains.NumberedInputDomains[0].Address));
            Assert.Same(RoutableDspCardOutput.Get(DspCard.Output(44 * 64 + 1)), DspIoRegistry.Instance.Dests.GetByAddress(domains.NumberedOutputDomains[1].Address));

            // The generic range names its ports by their place among all ranges' ports, unless they
            // are named by their range.
            var port = Port(1, 2);
            Assert.Equal("2", port.Name);
            Assert.Equal("MADI port 2", port.ToString());
            port.AssociateWithHost = true;
            try
            {
                Assert.Equal("Card Stage 65-128", port.Name);
                Assert.Equal("Card Stage 65-128", port.MadiPortNetDomains.NetSlot.Name);
                Assert.Equal("MADI Stage port 2", port.ToString());
            }
            finally
            {
                port.AssociateWithHost = false;
            }

            Assert.Equal("2", port.MadiPortNetDomains.NetSlot.Name);
        }

        [Fact]
        public void Odd_even_redundancy_takes_the_backup_off_the_network_sets_the_hardware_and_the_ports_follow_their_locks()
        {
            var main = Port(1, 1);
            var backup = Port(1, 2);
            var pair = Range.RedundantMadiPortPairs.Single();
            var hardware = new RecordingRedundancyHardware();
            PortsRedundancy.HardwareRangeRedundancyController.HardwareRedundancyApplier = hardware;
            var locks = LockListener.SignalLockUpdateHandler;
            try
            {
                main.ConfigureRedundancy(RedundancyScheme.OddEvenAdjacent, false, true);
                backup.ConfigureRedundancy(RedundancyScheme.OddEvenAdjacent, false, true);

                Assert.Equal(RedundancyRank.Backup, backup.Redundancy.Rank);
                Assert.True(pair.RedundancyIsActive);
                // Only the main port of the pair switches the hardware, for both of its ports.
                Assert.Equal(new[] { true, true, false, false, false, false }, hardware.Applied.Single());
                Assert.Null(Registered(backup.MadiPortNetDomains.InputDomains[0]));
                Assert.NotNull(Registered(main.MadiPortNetDomains.InputDomains[0]));
                Assert.False(backup.DevicesHost.AcceptsAttachments);
                Assert.False(Devices.ForceDevice(typeof(GenericMadiAudioDeviceDriver), backup.GlobalIndex));

                // The ports follow the lock the hardware reports. Off a console (the offline setup)
                // the pair counts as whole and its devices as offline, whatever the locks.
                locks.ProcessStatusReportedByHardware(0, true, RedundancyRank.Main);
                Assert.Equal(PortLock.Locked, main.LockStatus);
                Assert.NotEqual(PortLock.Locked, backup.LockStatus);
                Assert.Equal(RedundantResourcesStatus.Safe, pair.Status);
                Assert.Equal(RedundantResourcesStatus.Safe, backup.Redundancy.ResourcesStatus);
                Assert.Equal(NetworkStatus.Offline, main.DevicesHost.NetworkStatus);

                // The hardware reports which port of a pair is active.
                PortsRedundancy.HardwareRangeRedundancyController.ProcessRedundancyStatusReportedByHardware(RedundancyRank.Main, 1, RedundancyStatus.Active);
                Assert.Equal(RedundancyStatus.Active, backup.Redundancy.RedundancyStatus);
            }
            finally
            {
                locks.ProcessStatusReportedByHardware(0, false, RedundancyRank.Main);
                main.ConfigureRedundancy(RedundancyScheme.None);
                backup.ConfigureRedundancy(RedundancyScheme.None);
            }

            Assert.False(pair.RedundancyIsActive);
            Assert.NotNull(Registered(backup.MadiPortNetDomains.InputDomains[0]));
            Assert.True(backup.DevicesHost.AcceptsAttachments);
        }

        [Fact]
        public void A_device_forced_on_a_port_is_integrated_with_its_connections_and_redirected_IO_and_cleared_again()
        {
            var port = Port(2, 1);
            var output = Type("IO.DEVice.FORCE \"Generic MADI\" 2 1", "IO.DEVice.SHOW 2 1 -v");
            Assert.Contains("Forced Generic MADI on 2.1.", output);
            var device = Assert.IsType<GenericMadiAudioDeviceDriver>(port.DevicesHost.HostedDevices.Single());
            Assert.Contains("\"Audio\" [inputs: 64][outputs: 64]", output);

            var netHost = device.NetHost;
            Assert.Same(netHost, Registered(netHost));
            Assert.Equal("Remote", netHost.GroupingID.GroupName);
            Assert.Equal("43 1", device.DeviceId);
            // The port's TDM connections: from the local port's terminal to the device, and back.
            var deviceId = netHost.Address.HostID;
            var localId = NetManager.Instance.LocalId;
            Assert.NotNull(NetManager.Instance.Connections.GetConnection(new ConnectionID(new Terminal(localId, 184), new Terminal(deviceId, 0), SignalFlows.Transmit)));
            Assert.NotNull(NetManager.Instance.Connections.GetConnection(new ConnectionID(new Terminal(deviceId, 1), new Terminal(localId, 185), SignalFlows.Transmit)));
            // The device's channels stand for the port's: routing at a device input reaches the port.
            var portInput = port.MadiPortNetDomains.InputDomains[2];
            var deviceInput = NetManager.Instance.Domains.Redirector.GetOriginalDomain(portInput.Address);
            Assert.Equal(deviceId, deviceInput.Address.HostID);
            Assert.Same(portInput, NetManager.Instance.Domains.Redirector.GetRedirectedDomain(deviceInput.Address));

            output = Type("IO.DEVice.PARAM 2 1", "IO.DEVice.PARAM 2 3", "IO.DEVice.CLEAR 2 1", "IO.DEVice.SHOW 2 1");
            Assert.Contains("No devices on " + Port(2, 3), output);
            Assert.Contains("Cleared device on 2.1.", output);
            Assert.Contains("No devices are configured.", output);
            Assert.Empty(port.DevicesHost.HostedDevices);
            Assert.Null(Registered(netHost));
        }

        [Fact]
        public void The_DEVice_commands_report_unknown_types_ranges_and_ports_and_force_or_clear_all_ports()
        {
            var output = Type("IO.DEVice.FORCE Mystery 2 1", "IO.DEVice.CLEAR 3", "IO.DEVice.SHOW 2 9", "IO.DEVice.CLEAR", "IO.DEVice.SHOW -s");
            Assert.Contains("Unable to resolve device type: \"Mystery\"", output);
            Assert.Contains("Invalid port range number 3", output);
            Assert.Contains("Invalid port number 9", output);
            Assert.Contains("You must specify a host number or use the \"all\" argument.", output);
            Assert.Contains("Supported device types:", output);

            // The backup port of a pair takes devices like any other while redundancy is off.
            output = Type("IO.DEVice.FORCE \"Generic MADI\" -a");
            Assert.DoesNotContain("Failed", output);
            Assert.Equal(6, Devices.AllDeviceDrivers.Count());
            Type("IO.DEVice.CLEAR -a");
            Assert.Empty(Devices.AllDeviceDrivers);
        }

        [Fact]
        public void Forcing_a_device_on_a_port_range_names_each_port_of_the_range()
        {
            try
            {
                var output = Type("IO.DEVice.FORCE \"Generic MADI\" 1");
                Assert.Contains("Forced Generic MADI on 1.1.", output);
                Assert.Contains("Forced Generic MADI on 1.2.", output);
            }
            finally
            {
                Devices.ClearAllDevices(Port(1, 1).GlobalIndex, DeviceCollection.RemovalPolicy.Force);
                Devices.ClearAllDevices(Port(1, 2).GlobalIndex, DeviceCollection.RemovalPolicy.Force);
            }
        }

        [Fact]
        public void Forcing_an_unknown_type_on_a_port_range_stops_after_the_message()
        {
            var output = Type("IO.DEVice.FORCE Mystery 1");
            Assert.Contains("Unable to resolve device type: \"Mystery\"", output);
            Assert.DoesNotContain("Encountered an error", output);
            Assert.Empty(Port(1, 1).DevicesHost.HostedDevices);
        }

        [Fact]
        public void Unaccounted_control_memory_of_an_active_port_is_handed_to_the_detectors()
        {
            DeviceDetectorRegistry.Instance.Register(new MarkerDetector());
            var port = Port(2, 2);
            var controller = DspCard.GetIOMemoryController(43);
            try
            {
                controller.UpdateMemory(0, 16, 1, new uint[] { 0x0BAD });
                Assert.Empty(port.DevicesHost.HostedDevices);

                port.IsActive = false;
                controller.UpdateMemory(0, 16, 1, new uint[] { MarkerDetector.Marker });
                Assert.Empty(port.DevicesHost.HostedDevices);

                port.IsActive = true;
                controller.UpdateMemory(0, 17, 1, new uint[] { MarkerDetector.Marker });
                var device = Assert.IsType<GenericMadiAudioDeviceDriver>(port.DevicesHost.HostedDevices.Single());
                Assert.True(device.WasAutoDetected);
                Assert.Same(device.NetHost, Registered(device.NetHost));
            }
            finally
            {
                port.IsActive = true;
                controller.UpdateMemory(0, 16, 2, new uint[2]);
                Devices.ClearAllDevices(port.GlobalIndex, DeviceCollection.RemovalPolicy.Force);
            }
        }

        [Fact]
        public void An_unfitted_port_purges_its_devices_and_takes_none_until_it_is_fitted_again()
        {
            var port = Port(2, 3);
            var settings = new DeviceSettings { Classification = DeviceFactoryRegistry.Instance.SupportedClassifications.Single(c => c.Name == "Generic MADI") };
            try
            {
                Assert.True(Devices.ForceDevice(typeof(GenericMadiAudioDeviceDriver), port.GlobalIndex));
                Assert.Equal("MADI  3", port.DevicesHost.BuildDeviceName(port.DevicesHost.HostedDevices.Single()));

                port.IsFitted = false;
                Assert.Empty(port.DevicesHost.HostedDevices);
                Assert.False(Devices.LoadDevice(settings, port.GlobalIndex));
                port.IsFitted = true;
                Assert.True(Devices.LoadDevice(settings, port.GlobalIndex));
                Assert.Single(port.DevicesHost.HostedDevices);
                Assert.Throws<ArgumentOutOfRangeException>(() => Devices.ClearAllDevices(99));
            }
            finally
            {
                port.IsFitted = true;
                Devices.ClearAllDevices(port.GlobalIndex, DeviceCollection.RemovalPolicy.Force);
            }
        }
    }
}
