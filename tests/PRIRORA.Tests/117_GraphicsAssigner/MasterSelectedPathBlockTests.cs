using System;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.GraphicsAssignerLib
{
    /// <summary>The master selected path block (one per process) over the layerable paths of the settings files.</summary>
    [Collection("ConsoleHardwareConfig")]
    public class MasterSelectedPathBlockTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        static MasterSelectedPathBlockTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        /// <summary>The block is made once, over the console's channel tiles: a console of one, as the program loads it.</summary>
        private static MasterSelectedPathBlock Block()
        {
            Assert.NotNull(s_assigner.Value);
            var tiles = new[] { new TileConfig(TileType.LiveChannel, "0171", 0, 2, AssignerRegularity.PerBay, 0, "Fader Tile 1") };
            ConsoleHardwareConfigStore.GenerateHardwareConfigurationFile(PhysicalModel.L100, tiles, new[] { new ScreenConfig(ScreenType.Main, 0, 2) }, 0x0171);
            ConsoleHardwareConfigStore.LoadHardwareConfigFile();
            return MasterSelectedPathBlock.GetBlock();
        }

        [Fact]
        public void SelectingAPathDeselectsThePreviousOne()
        {
            MasterSelectedPathBlock block = Block();
            PathSelectFunction channel = block.GetIsSelectedFunction(AssignerRegularity.PerChan, 3);
            PathSelectFunction aux = block.GetIsSelectedFunction(AssignerRegularity.PerAux, 1);

            Assert.True(channel.InputSelect(true));
            Assert.True(channel.Selected);
            Assert.True(aux.InputSelect(true));
            Assert.False(channel.Selected);
            Assert.True(aux.Selected);
            // deselecting the selected path leaves none selected
            Assert.True(aux.InputSelect(false));
            Assert.False(aux.Selected);
        }

        [Fact]
        public void APathOutsideTheConfiguredRangesHasNoSelectFunction()
        {
            MasterSelectedPathBlock block = Block();
            int channels = AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerChan);
            Assert.NotNull(block.GetIsSelectedFunction(AssignerRegularity.PerChan, channels - 1));
            Assert.Null(block.GetIsSelectedFunction(AssignerRegularity.PerChan, channels));
        }
    }
}
