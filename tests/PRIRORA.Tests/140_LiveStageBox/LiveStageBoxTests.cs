using System.Collections.Generic;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.LiveStageBox;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.IODevice.StageBox;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.RouterCard;
using PRIRORA.TalbeVik.IO;
using PRIRORA.Tests.IOCard;
using PRIRORA.Tests.RouterCard;
using Xunit;
using static PRIRORA.Tests.BulkIO.BulkIOFixture;
using IBuildsFirmwareVersionData = PRIRORA.RalneRen.Platform.IO.IBuildsFirmwareVersionData;

namespace PRIRORA.Tests.LiveStageBox
{
    /// <summary>
    /// The live stage box drivers as the program joins them: DriverComposer registers their factory
    /// and detector, and a rack that appears in the control memory of a MADI port (BulkIO's fixture:
    /// port 2.1 on connector 42) is detected by the router card configuration it reports, gets its
    /// driver on the port and is integrated into the environment with its audio, GPIO and MIDI I/O.
    /// </summary>
    [Collection("BulkIO")]
    public class LiveStageBoxTests
    {
        private sealed class TestMidiControllers : IHasMidiControllers
        {
            private sealed class Controller : MidiController
            {
                public Controller(int index) : base(index)
                {
                }

                public override void SendData(byte[] data, int daisyChainIndex = 0)
                {
                }
            }

            public MidiController GetMidiController(int index) => new Controller(index);
        }

        /// <summary>Names each version entry by its component and the card it stands for.</summary>
        private sealed class TestFirmwareVersions : IBuildsFirmwareVersionData
        {
            public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum) => Entry("023 " + cardNum, info);

            public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum) => Entry("053 " + cardNum, info);

            public VersionData Get041VersionData(VersionedComponentInfo info) => Entry("041", info);

            private static VersionData Entry(string card, VersionedComponentInfo info) =>
                new VersionData(info.DeviceName + " " + card, info.CurrentVersion.ToString("x4"), "", "", false);
        }

        static LiveStageBoxTests()
        {
            new DriverComposer();
            var services = Environment.Services;
            if (!services.Contains<GpiIoRegistry>())
                services.Register(GpiIoRegistry.Instance);
            if (!services.Contains<MidiIoRegistry>())
                services.Register(MidiIoRegistry.Instance);
            if (!services.Contains<IHasMidiControllers>())
                services.Register<IHasMidiControllers>(new TestMidiControllers());
            if (!services.Contains<IProvidesOperatingLevel>())
                services.Register<IProvidesOperatingLevel>(new TestOperatingLevel());
            if (!services.Contains<IBuildsFirmwareVersionData>())
                services.Register<IBuildsFirmwareVersionData>(new TestFirmwareVersions());
        }

        private static void RackWrites(ushort headerId, ushort[] words)
        {
            var stamped = words.Select(word => ((uint)word << 16) | headerId).ToArray();
            TestRackHost.OnAConsole(() => DspCard.GetIOMemoryController(42).UpdateMemory(0, 0, stamped.Length, stamped));
        }

        /// <summary>The rack appears on the locked port 2.1 of a console.</summary>
        private static DeviceDriverBase RackAppears(int firstCardType, int secondCardType)
        {
            TestRackHost.OnAConsole(() => LockListener.SignalLockUpdateHandler.ProcessStatusReportedByHardware(2, true, RedundancyRank.Main));
            RackWrites(RackController.IngressEgressHeaderId, TestRackHost.Image(firstCardType, secondCardType));
            return Port(2, 1).DevicesHost.HostedDevices.SingleOrDefault();
        }

        private static void RackLeaves()
        {
            DspCard.GetIOMemoryController(42).UpdateMemory(0, 0, 830, new uint[830]);
            LockListener.SignalLockUpdateHandler.ProcessStatusReportedByHardware(2, false, RedundancyRank.Main);
            Devices.ClearAllDevices(Port(2, 1).GlobalIndex, DeviceCollection.RemovalPolicy.Force);
        }

        private static DeviceIOCollection IO(DeviceDriverBase device, string name) =>
            device.DeviceIOCollections.Single(collection => collection.Name == name);

        private static IEnumerable<string> Names(IEnumerable<DeviceIO> ios) => ios.Select(io => io.NetIO.Name);

        [Fact]
        public void A_rack_of_two_RENSAVIA_cards_is_detected_as_a_D_32_32_with_paired_audio_GPIO_and_MIDI()
        {
            try
            {
                var device = RackAppears(35, 35);
                Assert.NotNull(device);
                Assert.Equal("Live I/O D 32.32", device.Classification.Name);
                Assert.True(device.WasAutoDetected);
                Assert.True(device.IsIntegrated);
                Assert.True(device.IsOnline);

                var rack = Assert.IsAssignableFrom<IHostsRouterCard>(device);
                Assert.Equal(0x0102, rack.RouterCard.FirmwareVersion);
                Assert.Equal(new[] { "Audio", "GPIO", "MIDI" }, device.DeviceIOCollections.Select(collection => collection.Name).OrderBy(name => name));
                var audio = IO(device, "Audio");
                Assert.Equal(16, audio.Inputs.Count());
                Assert.Equal(new[] { "1/2", "3/4" }, Names(audio.Outputs).Take(2));
                Assert.Equal(6, IO(device, "GPIO").Inputs.Single().NetComponents.Count());

                var settings = Assert.IsType<D3232Settings>(device.Settings);
                Assert.Equal(16, settings.RensaviaInputs.Length);
                Assert.Equal(16, settings.RensaviaOutputs.Length);
            }
            finally
            {
                RackLeaves();
            }
        }

        [Fact]
        public void An_ML_rack_takes_its_audio_from_its_analogue_cards_and_only_the_way_they_carry()
        {
            try
            {
                var device = RackAppears(18, 18);
                Assert.Equal("Live I/O ML I.32", device.Classification.Name);
                var audio = IO(device, "Audio");
                Assert.Equal(32, audio.Inputs.Count());
                Assert.Empty(audio.Outputs);
                var settings = Assert.IsType<MlI32Settings>(device.Settings);
                Assert.Equal(32, settings.Adcs.Length);
            }
            finally
            {
                RackLeaves();
            }

            try
            {
                var device = RackAppears(17, 17);
                Assert.Equal("Live I/O ML O.32", device.Classification.Name);
                Assert.Empty(IO(device, "Audio").Inputs);
                Assert.Equal(32, IO(device, "Audio").Outputs.Count());
                Assert.Equal(32, Assert.IsType<MlO32Settings>(device.Settings).Dacs.Length);
            }
            finally
            {
                RackLeaves();
            }
        }

        [Fact]
        public void A_rack_of_mixed_cards_gets_no_driver_and_a_rack_that_leaves_its_memory_goes_offline()
        {
            try
            {
                Assert.Null(RackAppears(19, 35));

                var device = RackAppears(19, 19);
                Assert.Equal("Live I/O ML 32.32", device.Classification.Name);
                Assert.True(device.IsOnline);

                // The rack's header goes: its router card, and with it the driver, go offline.
                RackWrites(0, new ushort[830]);
                Assert.False(((IHostsRouterCard)device).RouterCard.IsActive);
                Assert.False(device.IsOnline);
            }
            finally
            {
                RackLeaves();
            }
        }

        [Fact]
        public void The_firmware_versions_name_the_MADI_connector_and_list_the_router_card_then_each_fitted_card()
        {
            try
            {
                var device = RackAppears(35, 35);
                VersionData[] versions;
                Assert.True(device.GetFirmwareVersions(out versions));
                var connector = device.Host.Id + 1;
                Assert.Equal(
                    new[] { "041", "053 0", "053 1" }.Select(card => "(MADI " + connector + ") Live I/O D 32.32 " + card),
                    versions.Select(version => version.Name));
                Assert.Equal(new[] { "0102", "0201", "0301" }, versions.Select(version => version.CurrentVersion));
            }
            finally
            {
                RackLeaves();
            }
        }
    }
}
