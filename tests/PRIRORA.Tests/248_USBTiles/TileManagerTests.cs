using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Communication.Ftdi;
using PRIRORA.DeviceManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.Tests.DeviceManagement;
using PRIRORA.TempestSerialProtocol;
using PRIRORA.USBTiles;
using PRIRORA.ValdaRio;
using Xunit;
using Tile = PRIRORA.USBTiles.Tile;
using TileType = PRIRORA.NetworkTypes.TileType;

namespace PRIRORA.Tests.USBTiles
{
    /// <summary>A tile of the type the hardware configuration gives its id (249 holds the real ones).</summary>
    internal sealed class ConfiguredTile : Tile
    {
        public ConfiguredTile(int tileId, TileType tileType, TileManager tileManager) : base(tileId, tileType, tileManager) { }

        protected override uint GetHardwareVersion(PriroraDeviceProtocol priroraDeviceConnection) => 1;
        public override void Resend() { }
        public override void SetSurfaceIntensityPercentages(double surfaceIntensityPercentage) { }
        protected override SortedDictionary<byte, uint> GetSoftwareVersion(PriroraDeviceProtocol priroraDeviceConnection) => new SortedDictionary<byte, uint> { { MainModuleIndex, 1 } };
        protected override bool TryGetTileFirmwareFilename(byte moduleIndex, out string firmwareFilename) { firmwareFilename = null; return false; }
        public override string FirmwareUpdateName => "Configured tile";
        protected override uint ToVersionNumber(string versionString) => 0;
        protected override bool HandleErrorCodeEvent(RxMessage tileRxMessage, ushort errorCode) => false;
    }

    /// <summary>The FTDI detector, reporting only this class's tiles to the process-wide detection.</summary>
    internal sealed class TileManagerTestDetector : IDetectsDevices
    {
        private readonly FtdiDeviceDetector m_ftdi = new FtdiDeviceDetector();

        public string DetectionType => "Ftdi (tile manager tests)";
        // the D2XX stand-in is managed code: no native libFTD2XX.so lies beside the tests
        public bool LibraryIsPresent() => true;
        public bool GetLibraryVersion(out string libraryVersion) => ((IDetectsDevices)m_ftdi).GetLibraryVersion(out libraryVersion);

        public int Passes;

        public bool DetectDevices(out List<PriroraDeviceCommunication> devices)
        {
            System.Threading.Interlocked.Increment(ref Passes);
            bool found = m_ftdi.DetectDevices(out devices);
            devices = devices?.Where(device => device.Identifier.StartsWith("TILEMGR")).ToList();
            return found;
        }

        public void WriteDiagnosticsDataToCommandLine() { }
        public void ResetDiagnosticsData() { }
    }

    [Collection("ConsoleHardwareConfig")]
    public class TileManagerTests
    {
        private static readonly TileManagerTestDetector s_detector = new TileManagerTestDetector();

        private static readonly Lazy<TileBed.TestDeviceManager> s_manager = new Lazy<TileBed.TestDeviceManager>(() =>
        {
            var manager = TileBed.TileManager;
            // The console's layout is loaded before the manager starts, so detected tiles are made at once.
            ConsoleHardwareConfigStore.EnsureDefaultHardwareConfigFileExists(Model.L200, true);
            ConsoleHardwareConfigStore.LoadHardwareConfigFile();
            manager.MakeDetectedTilesAtOnce();
            PriroraDeviceDetector.SetDetectionInterval(10);
            PriroraDeviceDetector.SetNumberOfDetectionAttempts(1);
            PriroraDeviceDetector.RegisterDeviceDetector(s_detector);
            manager.StartManaging();
            PriroraDeviceDetector.StartDetection();
            return manager;
        });

        private static byte[] Id(int tileId) => new[] { (byte)tileId, (byte)(tileId >> 8) };

        [Fact]
        public void ADetectedTileIsMadeAsItsConfiguredTypeConnectedAndInitialised()
        {
            var manager = s_manager.Value;
            var bus = TileBed.Attach("TILEMGR-FADER2", tileId: Id(0x0101));
            PriroraDeviceDetector.PromptRedetection("test");

            Assert.True(TileBed.WaitUntil(() => manager.Created.Any(t => t.Serial == "TILEMGR-FADER2")));
            var tile = (Tile)manager.Tiles.Single(t => t.Serial == "TILEMGR-FADER2");
            Assert.Equal(0x0101, tile.TileId);
            Assert.Equal(TileType.LiveChannel, tile.TileType);
            Assert.True(tile.IsConnected);
            // identified (serial code, tile id), initialised, then told its initialisation is complete
            var codes = TileBed.Frames(bus).Select(f => f.Item1).ToList();
            Assert.Equal(new byte[] { 1, 2, 5 }, codes.Take(3));
            Assert.Contains(manager.TileConfigurationData.Tiles, t => t.Serial == "TILEMGR-FADER2");

            // a tile found again is the one already made (the second pass starts once the first has
            // handed on its devices)
            for (int i = 0; i < 2; i++)
            {
                int passes = s_detector.Passes;
                PriroraDeviceDetector.PromptRedetection("test");
                Assert.True(TileBed.WaitUntil(() => s_detector.Passes > passes));
            }
            Assert.Single(manager.Created, t => t.Serial == "TILEMGR-FADER2");
            Assert.Single(manager.Tiles, t => t.Serial == "TILEMGR-FADER2");
        }

        [Fact]
        public void ATileWhoseIdTheConfigurationDoesNotKnowIsClosedAndRecordedAsMisconfigured()
        {
            var manager = s_manager.Value;
            TileBed.Attach("TILEMGR-UNKNOWN", tileId: Id(0x0999));
            PriroraDeviceDetector.PromptRedetection("test");

            Assert.True(TileBed.WaitUntil(() => manager.MisconfiguredIds.Contains(0x0999)));
            Assert.DoesNotContain(manager.Tiles, t => t.TileId == 0x0999);
            Assert.True(TileBed.WaitUntil(() => !IsOpen("TILEMGR-UNKNOWN")));
            Assert.DoesNotContain(manager.Created, t => t.Serial == "TILEMGR-UNKNOWN");
        }

        [Fact]
        public void ASecondTileReportingTheIdOfAnOpenTileIsClosedAndTheFirstKeepsItsConnection()
        {
            var manager = s_manager.Value;
            TileBed.Attach("TILEMGR-FADER3", tileId: Id(0x0102));
            PriroraDeviceDetector.PromptRedetection("test");
            Assert.True(TileBed.WaitUntil(() => manager.Created.Any(t => t.Serial == "TILEMGR-FADER3")));

            var duplicate = TileBed.Attach("TILEMGR-FADER3-AGAIN", tileId: Id(0x0102));
            PriroraDeviceDetector.PromptRedetection("test");

            // opened, identified and initialised, then let go: the id already has its open tile
            Assert.True(TileBed.WaitUntil(() => TileBed.Frames(duplicate).Any(f => f.Item1 == 5)));
            Assert.True(TileBed.WaitUntil(() => !IsOpen("TILEMGR-FADER3-AGAIN")));
            Assert.True(IsOpen("TILEMGR-FADER3"));
            Assert.Single(manager.Tiles, t => t.TileId == 0x0102);
        }

        private static bool IsOpen(string serial)
        {
            new FtdiDeviceDetector().DetectDevices(out List<PriroraDeviceCommunication> devices);
            return devices.Single(d => d.Identifier == serial).IsOpen;
        }
    }
}
