using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.BulkIO;
using Xunit;

namespace PRIRORA.Tests.Blacklight
{
    /// <summary>The audio engine's Blacklight environment: the system sample rate.</summary>
    [Export(typeof(IBlacklightEnvironment))]
    internal sealed class TestBlacklightEnvironment : IBlacklightEnvironment
    {
        public static readonly TestSampleRateStatus Rate = new TestSampleRateStatus();

        public SampleRateStatus SampleRateStatus => Rate;
    }

    /// <summary>The front panel's port mode settings for a Blacklight port.</summary>
    internal sealed class TestPortMode : IProvidesBlacklightPortMode, IProvidesPhysicalPortMode
    {
        private BlacklightPortMode mode;

        public BlacklightPortMode BlacklightPortMode
        {
            get { return mode; }
            set { mode = value; BlacklightPortModeChanged?.Invoke(this, EventArgs.Empty); }
        }

        public event EventHandler BlacklightPortModeChanged;

        public PhysicalPortMode PhysicalPortMode { get; set; }

        public event EventHandler PhysicalPortModeChanged;
    }

    internal sealed class TestPortFunctions : IProvidesBlacklightPortFunctions
    {
        public readonly TestPortMode Configured = new TestPortMode();

        public IProvidesPhysicalPortMode PhysicalPortMode => Configured;

        public IProvidesBlacklightPortMode RequestedBlacklightPortMode => Configured;

        public IProvidesBlacklightPortMode ConfiguredBlacklightPortMode => Configured;
    }

    /// <summary>The program's settings of the device type configured on each Blacklight port (by port number).</summary>
    [Export]
    [Export(typeof(ISpecifiesConfiguredDeviceTypes))]
    internal sealed class TestConfiguredDeviceTypes : ISpecifiesConfiguredDeviceTypes
    {
        public Dictionary<uint, BlacklightDeviceType> DeviceTypeByPortNumber { get; private set; } = new Dictionary<uint, BlacklightDeviceType>();

        public event EventHandler DeviceTypesByPortNumberChanged;

        public void Set(Dictionary<uint, BlacklightDeviceType> deviceTypes)
        {
            DeviceTypeByPortNumber = deviceTypes;
            DeviceTypesByPortNumberChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The DSP card's Blacklight status pushes.</summary>
    internal sealed class TestHardwareStatus : IAnnouncesBlacklightHardwareStatusChanges
    {
        public event EventHandler<BlacklightDeviceStatusEventArgs> BlacklightDeviceStatusChanged;

        public void Push(BlacklightDeviceStatus status) =>
            BlacklightDeviceStatusChanged?.Invoke(this, new BlacklightDeviceStatusEventArgs(BlacklightDeviceStatusEventSource.BlacklightPushStatus, status));
    }

    /// <summary>
    /// Blacklight as the audio engine joins it (live family, 48 kHz), once per process (the port
    /// registries are static): the MEF parts of the assembly on the engine's environment, one
    /// Blacklight port (index 0) whose eight MADI connectors (48 to 55) sit on the DSP card, its MADI
    /// ports integrated into the engine's network, the port's mode settings and the updates handler
    /// fed by the card's status pushes.
    /// </summary>
    internal static class BlacklightFixture
    {
        public static readonly CompositionContainer Container;
        public static readonly BlacklightPortDriversManager Manager;
        public static readonly PrimaryBlacklightPortDriver Port;
        public static readonly MadiConnector[] Connectors;
        public static readonly TestPortFunctions Modes = new TestPortFunctions();
        public static readonly TestHardwareStatus Hardware = new TestHardwareStatus();

        static BlacklightFixture()
        {
            TestBlacklightEnvironment.Rate.Set(SampleRate.Rate48000);
            var card = BulkIOFixture.DspCard;
            Container = new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(PrimaryBlacklightPortDriver).Assembly),
                new TypeCatalog(typeof(TestBlacklightEnvironment), typeof(TestConfiguredDeviceTypes))));
            Container.GetExportedValues<PRIRORA.UtilsLib.Composition.IServerBootstrapComponent>().ToArray();

            Connectors = MadiConnector.CreateRange(Enumerable.Range(48, 8), Enumerable.Range(8, 8), Enumerable.Range(8, 8), TestBlacklightEnvironment.Rate, card, card);
            var domains = new BlacklightPortNetDomains(Connectors.Select(connector => new MadiPortNetDomains(connector)));
            Manager = Container.GetExportedValue<BlacklightPortDriversManager>();
            Manager.CreateAllBlacklightPortDrivers(new Dictionary<int, BlacklightPortNetDomains> { { 0, domains } });
            Port = Manager.GetMainDspPrimaryBlacklightPortDriver(1);
            Port.SetBlacklightPortModesProvider(Modes);
            // The local host's Blacklight sub host: the one the program's sub host lookup registered, if asked already.
            var subHost = PRIRORA.Tests.RoutingEngine.RoutingFixture.LocalSubHost((Host)NetManager.Instance.Domains.GetDomain(new Address(NetManager.Instance.LocalId)), 0x15, "Blacklight");
            foreach (var madiPort in Port.MadiOnBlacklight.MadiPorts)
                madiPort.IntegrateIntoEnvironment(BulkIOFixture.Environment, subHost);

            BlacklightDeviceDetectionAnnouncer.Instance.SetHardwareStatusChangeAnnouncer(Hardware);
            new BlacklightPortUpdatesHandler(Manager, BlacklightDeviceDetectionAnnouncer.Instance).StartHandlingUpdates();
        }

        public static BlacklightDeviceStatus Status(uint lowerVer, uint upperVer, HcDeviceType hcType)
        {
            var status = BlacklightDeviceStatus.BuildForLive(0, lowerVer, upperVer);
            status.HcType = hcType;
            return status;
        }
    }

    /// <summary>
    /// The Blacklight port as the program joins it (see <see cref="BlacklightFixture"/>): its
    /// drivers built by the manager, the detected device types pushed by the card, the configured
    /// port mode with the TDM slots and MADI ports it sets, and the DSP slot assignments.
    /// </summary>
    [Collection("Blacklight")]
    public class BlacklightTests
    {
        private static PrimaryBlacklightPortDriver Port => BlacklightFixture.Port;

        private static bool Connected(int connector) => BulkIOFixture.DspCard.Input(connector * 64).IsConnected;

        [Fact]
        public void The_manager_builds_the_port_with_its_MADI_ports_and_registers_it()
        {
            Assert.NotNull(Port);
            Assert.Equal(new[] { (BlacklightPortDriver)Port }, BlacklightFixture.Manager.AllBlacklightPortDrivers);
            Assert.Same(Port, BlacklightPortDriversRegistry.GetPortByGlobalIndex(RedundancyRank.Main, 0));
            Assert.Null(BlacklightFixture.Manager.GetMainDspPrimaryBlacklightPortDriver(3));
            Assert.Equal(Enumerable.Range(48, 8), Port.MadiOnBlacklight.PrimaryMadiPortDrivers.Select(port => port.MadiConnector.Index));
            Assert.Equal(Enumerable.Range(0, 8), Port.MadiOnBlacklight.PrimaryMadiPortDrivers.Select(port => port.IndexOnHost));
            Assert.Equal(AssignerRegularity.PerBlacklightCard, Port.MadiOnBlacklight.Regularity);
        }

        [Fact]
        public void The_DSP_slots_at_the_port_terminal_take_the_first_256_channels_of_its_connectors()
        {
            var terminal = BlacklightFixture.Container.GetExportedValue<LocalHostBlacklightConnectionFactory>().GetLocalBlacklightTerminal(Port);
            Assert.Equal(1, terminal.Port);

            var sources = DspAudioSlotAssignmentRegistry.Sources.GetAssignmentsAtTerminal(terminal);
            var dests = DspAudioSlotAssignmentRegistry.Dests.GetAssignmentsAtTerminal(terminal);
            Assert.Equal(256, sources.Count);
            Assert.Equal(256, dests.Count);
            Assert.Same(BlacklightFixture.Connectors[0].AllRoutableInputs.First(), sources.Single(pair => pair.Key.Slot == 1).Value);
            Assert.Same(BlacklightFixture.Connectors[3].AllRoutableOutputs.Last(), dests.Single(pair => pair.Key.Slot == 256).Value);
        }

        [Fact]
        public void A_bridge_mode_connects_four_MADI_ports_at_48kHz_and_a_concentrator_all_eight()
        {
            try
            {
                BlacklightFixture.Modes.Configured.BlacklightPortMode = BlacklightPortMode.XLightBridge;
                Assert.Equal(BlacklightDeviceType.XLightBridge, Port.ConfiguredDeviceType);
                Assert.True(Port.IsConfiguredDeviceTypeBridge);
                Assert.Equal(new[] { true, true, true, true, false, false, false, false }, Enumerable.Range(48, 8).Select(Connected));
                Assert.Equal(new[] { true, true, true, true, false, false, false, false }, Port.MadiOnBlacklight.PrimaryMadiPortDrivers.Select(port => port.IsActive));
                Assert.Equal(49 * 64, BulkIOFixture.DspCard.Input(49 * 64).ConnectedSlotIndex);

                BlacklightFixture.Modes.Configured.BlacklightPortMode = BlacklightPortMode.Concentrator;
                Assert.Equal(BlacklightDeviceType.BlacklightConcentrator, Port.ConfiguredDeviceType);
                Assert.False(Port.IsConfiguredDeviceTypeBridge);
                Assert.All(Enumerable.Range(48, 8), connector => Assert.True(Connected(connector)));
                Assert.All(Port.MadiOnBlacklight.PrimaryMadiPortDrivers, port => Assert.True(port.IsActive));
            }
            finally
            {
                BlacklightFixture.Modes.Configured.BlacklightPortMode = BlacklightPortMode.None;
            }
            Assert.Equal(BlacklightDeviceType.None, Port.ConfiguredDeviceType);
        }

        [Fact]
        public void The_configured_device_types_of_the_settings_reach_the_port_and_a_removed_one_clears_it()
        {
            var settings = BlacklightFixture.Container.GetExportedValue<TestConfiguredDeviceTypes>();
            var applier = BlacklightFixture.Container.GetExportedValue<ConfiguredDeviceTypesApplier>();
            try
            {
                settings.Set(new Dictionary<uint, BlacklightDeviceType> { { 1, BlacklightDeviceType.BlacklightBridge }, { 2, BlacklightDeviceType.Twin } });
                applier.ApplyConfiguredDeviceTypesToPorts(new[] { Port });
                Assert.Equal(BlacklightDeviceType.BlacklightBridge, Port.ConfiguredDeviceType);
                Assert.Equal(new[] { true, true, true, true, false, false, false, false }, Port.MadiOnBlacklight.PrimaryMadiPortDrivers.Select(port => port.IsActive));

                settings.Set(new Dictionary<uint, BlacklightDeviceType> { { 2, BlacklightDeviceType.Twin } });
                Assert.Equal(BlacklightDeviceType.None, Port.ConfiguredDeviceType);
                Assert.All(Port.MadiOnBlacklight.PrimaryMadiPortDrivers, port => Assert.True(port.IsActive));
            }
            finally
            {
                settings.Set(new Dictionary<uint, BlacklightDeviceType>());
            }
        }

        [Fact]
        public void A_pushed_status_sets_the_detected_device_type_once_per_change()
        {
            var changes = 0;
            EventHandler counted = (sender, e) => changes++;
            Port.DetectedDeviceTypeChanged += counted;
            try
            {
                BlacklightFixture.Hardware.Push(BlacklightFixture.Status(0x8001, 0, HcDeviceType.XLightBridge));
                Assert.Equal(BlacklightDeviceType.XLightBridge, Port.DetectedDeviceType);
                Assert.Equal(BlacklightPortMode.XLightBridge, Port.DetectedMode);
                BlacklightFixture.Hardware.Push(BlacklightFixture.Status(0x8002, 0, HcDeviceType.XLightBridge));
                Assert.Equal(1, changes);

                // No handler of this build takes a bridge, so the port goes back to no device.
                Assert.False(Port.IsActive);
                Assert.All(Port.MadiOnBlacklight.PrimaryMadiPortDrivers, port => Assert.False(port.IsActive));

                BlacklightFixture.Hardware.Push(BlacklightFixture.Status(0, 0, HcDeviceType.None));
                Assert.Equal(BlacklightDeviceType.None, Port.DetectedDeviceType);
                Assert.Equal(2, changes);
            }
            finally
            {
                Port.DetectedDeviceTypeChanged -= counted;
            }
        }

        private static bool[] IoOnTheNetwork() => Port.MadiOnBlacklight.PrimaryMadiPortDrivers.Cast<MainDspCorePrimaryMadiPortDriver>()
            .Select(port => NetManager.Instance.Domains.GetDomain(port.MadiPortNetDomains.InputDomains[0].Address) != null
                && NetManager.Instance.Domains.GetDomain(port.MadiPortNetDomains.OutputDomains[63].Address) != null).ToArray();

        [Fact]
        public void A_detected_single_device_activates_the_primary_MADI_ports_without_redundancy_and_takes_their_IO_off_the_network()
        {
            try
            {
                BlacklightFixture.Hardware.Push(BlacklightFixture.Status(0x7FFF, 0, HcDeviceType.XLightBridge));
                Assert.Equal(BlacklightDeviceType.Single, Port.DetectedDeviceType);
                Assert.True(Port.IsActive);
                Assert.All(Port.MadiOnBlacklight.PrimaryMadiPortDrivers, port => Assert.True(port.IsActive));
                Assert.All(Port.MadiOnBlacklight.PrimaryMadiPortDrivers, port => Assert.Equal(RedundancyScheme.None, port.Redundancy.Scheme));
                Assert.All(Port.MadiOnBlacklight.SecondaryMadiPorts, port => Assert.False(port.IsActive));
                Assert.All(IoOnTheNetwork(), Assert.False);
            }
            finally
            {
                BlacklightFixture.Hardware.Push(BlacklightFixture.Status(0, 0, HcDeviceType.None));
            }
            Assert.All(Port.MadiOnBlacklight.PrimaryMadiPortDrivers, port => Assert.False(port.IsActive));
        }

        [Fact]
        public void A_detected_twin_device_pairs_all_MADI_ports_odd_even_without_their_IO_and_no_device_puts_it_back()
        {
            try
            {
                BlacklightFixture.Hardware.Push(BlacklightFixture.Status(5, 1, HcDeviceType.None));
                Assert.Equal(BlacklightDeviceType.Twin, Port.DetectedDeviceType);
                Assert.All(Port.MadiOnBlacklight.MadiPorts, port => Assert.True(port.IsActive));
                Assert.All(Port.MadiOnBlacklight.MadiPorts, port => Assert.Equal(RedundancyScheme.OddEvenAdjacent, port.Redundancy.Scheme));
                Assert.Equal(new[] { RedundancyRank.Main, RedundancyRank.Backup }, Port.MadiOnBlacklight.PrimaryMadiPortDrivers.Take(2).Select(port => port.Redundancy.Rank).ToArray());
                Assert.All(IoOnTheNetwork(), Assert.False);
            }
            finally
            {
                BlacklightFixture.Hardware.Push(BlacklightFixture.Status(0, 0, HcDeviceType.None));
            }

            // No device clears the redundancy, which registers the ports' I/O again.
            Assert.All(Port.MadiOnBlacklight.MadiPorts, port => Assert.False(port.IsActive));
            Assert.All(IoOnTheNetwork(), Assert.True);
        }

        [Theory]
        [InlineData(0u, 7u, HcDeviceType.BlacklightBridge, BlacklightDeviceType.None)]
        [InlineData(5u, 1u, HcDeviceType.None, BlacklightDeviceType.Twin)]
        [InlineData(0x7FFFu, 0u, HcDeviceType.XLightBridge, BlacklightDeviceType.Single)]
        [InlineData(0x8000u, 0u, HcDeviceType.BlacklightBridge, BlacklightDeviceType.BlacklightBridge)]
        [InlineData(0x8000u, 0u, HcDeviceType.None, BlacklightDeviceType.None)]
        // Dante bridges count on broadcast consoles only; this build is of the live family.
        [InlineData(0x8000u, 0u, HcDeviceType.ZenleLinBridge, BlacklightDeviceType.None)]
        public void A_status_decodes_its_device_type_from_the_versions_and_the_HC_type(uint lowerVer, uint upperVer, HcDeviceType hcType, BlacklightDeviceType expected)
        {
            var status = BlacklightFixture.Status(lowerVer, upperVer, hcType);
            Assert.Equal(expected, status.DeviceType);
            Assert.Equal(expected, status.DeviceSpecification.DeviceType);
        }

        [Fact]
        public void A_status_of_an_unlisted_HC_type_has_no_device_type_and_a_port_out_of_range_is_dropped()
        {
            var status = BlacklightFixture.Status(0x8000, 0, (HcDeviceType)99);
            Assert.Null(status.DeviceType);
            Assert.Null(status.DeviceSpecification);

            var detections = new List<BlacklightDeviceSpecification>();
            EventHandler<BlacklightDeviceSpecificationEventArgs> recorded = (sender, e) => detections.Add(e.BlacklightDeviceSpecification);
            BlacklightDeviceDetectionAnnouncer.Instance.DetectedDeviceChanged += recorded;
            try
            {
                var outOfRange = BlacklightDeviceStatus.BuildForLive(4, 0x8000, 0);
                outOfRange.HcType = HcDeviceType.BlacklightBridge;
                BlacklightFixture.Hardware.Push(outOfRange);
                Assert.Empty(detections);
            }
            finally
            {
                BlacklightDeviceDetectionAnnouncer.Instance.DetectedDeviceChanged -= recorded;
            }
        }

        [Fact]
        public void A_pushed_status_of_an_unlisted_HC_type_is_ignored()
        {
            var detections = new List<BlacklightDeviceSpecification>();
            EventHandler<BlacklightDeviceSpecificationEventArgs> recorded = (sender, e) => detections.Add(e.BlacklightDeviceSpecification);
            BlacklightDeviceDetectionAnnouncer.Instance.DetectedDeviceChanged += recorded;
            try
            {
                BlacklightFixture.Hardware.Push(BlacklightFixture.Status(0x8000, 0, (HcDeviceType)99));
                Assert.Empty(detections);
            }
            finally
            {
                BlacklightDeviceDetectionAnnouncer.Instance.DetectedDeviceChanged -= recorded;
                BlacklightFixture.Hardware.Push(BlacklightFixture.Status(0, 0, HcDeviceType.None));
            }
        }

        [Fact]
        public void The_protocol_carries_256_audio_channels_up_to_96kHz_on_a_live_console()
        {
            var protocol = BlacklightCommunicationsProtocol.Instance;
            Assert.Equal(256, protocol.GetChannelCount(48000, Signals.Audio));
            Assert.Equal(256, protocol.GetChannelCount(96000, Signals.Audio));
            Assert.Equal(0, protocol.GetChannelCount(192000, Signals.Audio));
            Assert.Equal(int.MaxValue, protocol.GetChannelCount(48000, Signals.Control));
            Assert.Equal(0, protocol.GetChannelCount(48000, Signals.Video));
        }
    }
}
