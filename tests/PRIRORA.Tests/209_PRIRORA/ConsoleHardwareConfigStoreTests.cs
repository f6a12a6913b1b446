using System.IO;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.RalneRenPlatform
{
    /// <summary>
    /// The store is process-wide (one configuration directory, one current configuration), as is
    /// the tile manager that reads it.
    /// </summary>
    [Collection("ConsoleHardwareConfig")]
    public class ConsoleHardwareConfigStoreTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        static ConsoleHardwareConfigStoreTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            // the store's follow-detail control is made on the surface's assigner
            lock (typeof(Assigner))
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
        }

        private static string[] ConfigFiles() =>
            Directory.GetFiles(SystemFilePaths.ConfigFileDir, "HardwareConfiguration_*.xml").Select(Path.GetFileName).ToArray();

        [Fact]
        public void AModelsDefaultLayoutIsWrittenAndLoadedAndAnswersForItsTiles()
        {
            ConsoleHardwareConfigStore.EnsureDefaultHardwareConfigFileExists(Model.L200Plus, true);
            ConsoleHardwareConfigStore.LoadHardwareConfigFile();

            Assert.Equal(new[] { "HardwareConfiguration_L200.xml" }, ConfigFiles());
            Assert.True(ConsoleHardwareConfigStore.LoadedConfigurationFile);
            Assert.Equal(TileType.L200Master, ConsoleHardwareConfigStore.GetTileTypeFromTileId(0x0604));
            Assert.True(ConsoleHardwareConfigStore.HasMasterTile());
            Assert.Equal(1, ConsoleHardwareConfigStore.GetBayRegularFromTileId(0x0101));
            Assert.Null(ConsoleHardwareConfigStore.GetBayRegularFromTileId(0x0604));
            Assert.Equal(0x0104, ConsoleHardwareConfigStore.GetTileIdFromBayRegular(4));
            Assert.True(ConsoleHardwareConfigStore.TileIdIsLocal(0x0100));
            Assert.False(ConsoleHardwareConfigStore.TileIdIsLocal(0x0104));
            Assert.Equal(TileType.Unknown, ConsoleHardwareConfigStore.GetTileTypeFromTileId(0x0999));
        }

        [Fact]
        public void AGeneratedLayoutReplacesTheOtherModelsFileAndRemoteTilesSortIntoTheFirstRow()
        {
            ConsoleHardwareConfigStore.EnsureDefaultHardwareConfigFileExists(Model.L200, true);
            var tiles = new[]
            {
                new TileConfig(TileType.LiveChannel, "0101", 0, 3, AssignerRegularity.PerBay, 1, "Fader Tile 2"),
                new TileConfig(TileType.LiveControl, "0304", 1, 1, AssignerRegularity.PerConsole, 0, "Control Tile"),
                new TileConfig(TileType.LiveChannel, "0104", ConsoleHardwareConfigStore.RemoteTileRow, 1, AssignerRegularity.PerBay, 4, "Remote Fader Tile 1"),
            };

            ConsoleHardwareConfigStore.GenerateHardwareConfigurationFile(PhysicalModel.L100, tiles, new[] { new ScreenConfig(ScreenType.Main, 0, 1) }, 0x0101);
            ConsoleHardwareConfigStore.LoadHardwareConfigFile();

            Assert.Equal(new[] { "HardwareConfiguration_L100.xml" }, ConfigFiles());
            Assert.Equal(0x0101, ConsoleHardwareConfigStore.GetFollowDetailTileId());
            Assert.False(ConsoleHardwareConfigStore.HasMasterTile());
            Assert.Equal(new[] { 0x0104, 0x0101, 0x0304 },
                         ConsoleHardwareConfigStore.OrderTileConfigs(ConsoleHardwareConfigStore.GetTileConfigs()).Select(t => t.Id));
        }

        [Fact]
        public void ShowPrintsATileThatSharesItsCellWithAScreen()
        {
            ConsoleHardwareConfigStore.EnsureDefaultHardwareConfigFileExists(Model.L200, true);
            var tiles = new[] { new TileConfig(TileType.LiveControl, "0304", 0, 0, AssignerRegularity.PerConsole, 0, "Control Tile") };
            ConsoleHardwareConfigStore.GenerateHardwareConfigurationFile(PhysicalModel.L100, tiles, new[] { new ScreenConfig(ScreenType.Main, 0, 0) }, 0x0304);
            ConsoleHardwareConfigStore.LoadHardwareConfigFile();

            var output = InterpTests.RunLines(interp => interp.CmdInterpLoop(), "HardwareConfig.Show");

            Assert.Contains("Screen", output);
            Assert.Contains("LiveControl", output);
        }

        [Fact]
        public void AModelWithNoPhysicalLayoutFailsAndWritesNoFile()
        {
            ConsoleHardwareConfigStore.EnsureDefaultHardwareConfigFileExists(Model.L300, true);

            Assert.Throws<PriroraAssert.PriroraAssertionFailureException>(() => ConsoleHardwareConfigStore.EnsureDefaultHardwareConfigFileExists(Model.Unknown, true));
            Assert.Equal(new[] { "HardwareConfiguration_L300.xml" }, ConfigFiles());
        }
    }
}
