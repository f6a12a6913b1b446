using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupAssigners;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.GraphicsAssignerLib
{
    /// <summary>The strip encoder labels follow the console's detail tile (ConsoleHardwareConfigStore, process-wide).</summary>
    [Collection("ConsoleHardwareConfig")]
    public class StripEncoderLabelGroupAssignerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        static StripEncoderLabelGroupAssignerTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        /// <summary>A console whose detail tile is the channel tile of the given id.</summary>
        private static void LoadLayoutFollowing(int tileId)
        {
            var tiles = new[]
            {
                new TileConfig(TileType.LiveChannel, "0171", 0, 2, AssignerRegularity.PerBay, 0, "Fader Tile 1"),
                new TileConfig(TileType.LiveChannel, "0172", 0, 3, AssignerRegularity.PerBay, 1, "Fader Tile 2"),
            };
            ConsoleHardwareConfigStore.GenerateHardwareConfigurationFile(PhysicalModel.L100, tiles, new[] { new ScreenConfig(ScreenType.Main, 0, 2) }, tileId);
            ConsoleHardwareConfigStore.LoadHardwareConfigFile();
        }

        private static string WaitFor(Func<string> shown, string expected)
        {
            var watch = Stopwatch.StartNew();
            while (shown() != expected && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            return shown();
        }

        [Fact]
        public void TheLabelsShowTheGroupOfTheFollowedChannelTilesBayElseTheBlankGroup()
        {
            Assert.NotNull(s_assigner.Value);
            string shown = null;
            var label = new EventAssignerControl("StripEncoderLabel.117", AssignerRegularity.PerConsole, 0, 0);
            label.DisplayChanged += (s, e) => Volatile.Write(ref shown, e.ToDisplayString());
            var controls = new ControlGroup("StripEncoderLabels.117", AssignerRegularity.PerConsole, 0, 0);
            controls.AddControl(label.Id);
            var blank = new FunctionGroup("StripEncoderBlank.117", AssignerRegularity.PerConsole, 0, 0);
            blank.AddFunction(new ReadonlyStringAssignerFunction("StripEncoderBlankText.117", AssignerRegularity.PerConsole, 0, 0, "blank").Id);
            var bayTwo = new FunctionGroup("StripEncoder.117", AssignerRegularity.PerBay, 2, 0);
            bayTwo.AddFunction(new ReadonlyStringAssignerFunction("StripEncoderBayText.117", AssignerRegularity.PerBay, 2, 0, "bay 2").Id);
            LoadLayoutFollowing(0x0172);

            new StripEncoderLabelGroupAssigner(controls.Id, "StripEncoder.117", blank.Id);
            // the followed tile is not yet registered as a channel tile
            Assert.Equal("blank", WaitFor(() => Volatile.Read(ref shown), "blank"));

            StripEncoderLabelGroupAssigner.RegisterChanTile(0x0172, 2);
            Assert.Equal("bay 2", WaitFor(() => Volatile.Read(ref shown), "bay 2"));

            LoadLayoutFollowing(0x0171);
            Assert.Equal("blank", WaitFor(() => Volatile.Read(ref shown), "blank"));
        }
    }
}
