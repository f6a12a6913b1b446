using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Data.Automation.CueDetails;
using PRIRORA.GraphicsAssignerLib.SoftKeys;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.FrontPanel.AssignerConfig
{
    /// <summary>
    /// The Tiles surface's group builder, run as the front panel's group creator runs it: its groups stand where
    /// the tile assignments look them up.
    /// </summary>
    [Collection("ConsoleHardwareConfig")]
    public class TilesGroupsTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theViewer = typeof(PathNumMapViewer).GetField("s_theViewer", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theSoftKeys = typeof(SoftKeyFunctionGroupManager).GetField("s_theSoftKeyFunctionGroupManager", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        static TilesGroupsTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        /// <summary>
        /// Runs the program's start steps the builders need, on a fresh assigner, then the test; the test run's
        /// assigner, viewer and soft key manager are put back after.
        /// </summary>
        private static void InAFreshStart(Action test)
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            object softKeysBefore = s_theSoftKeys.GetValue(null);
            object mapViewerBefore = s_theViewer.GetValue(null);
            try
            {
                // A fresh assigner, so the functions the builder makes do not clash with other tests' ones.
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                // The strips' number displays read the path map viewer: a fresh one, with the maps its constructor makes
                // for the paths the options map, over the shipped path settings (no track bus or mix-minus paths).
                s_theViewer.SetValue(null, null);
                new PathNumMapViewer();
                // The program makes the soft key manager before it builds its groups; the builder files its user keys there.
                new SoftKeyFunctionGroupManager();
                // The program registers the showfile storage items with its project client at start.
                if (PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary.TheItemDictionary == null)
                {
                    var client = new PRIRORA.ProjectLib.Client(ComponentType.FrontPanel, "Test", 1, 1);
                    client.SetAllowedLoadOrderedProjectItemNames(new List<string> { PRIRORA.GenericFunctionLib.GenericStorageProjectItemType.Misc.ToString() });
                    new PRIRORA.GenericFunctionLib.GenericStorageProjectItemDictionary(client);
                }
                // The query manager the builder uses reads the console's tiles: a console of one, as the program loads it.
                var tiles = new[] { new TileConfig(TileType.LiveChannel, "0171", 0, 2, AssignerRegularity.PerBay, 0, "Fader Tile 1") };
                ConsoleHardwareConfigStore.GenerateHardwareConfigurationFile(PhysicalModel.L100, tiles, new[] { new ScreenConfig(ScreenType.Main, 0, 2) }, 0x0171);
                ConsoleHardwareConfigStore.LoadHardwareConfigFile();
                test();
            }
            finally
            {
                s_theSoftKeys.SetValue(null, softKeysBefore);
                s_theViewer.SetValue(null, mapViewerBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        /// <summary>Builds one of the group creator's builders, made by name as the creator makes it.</summary>
        private static void Build(string builder)
        {
            var type = typeof(CueOptionsViewModel).Assembly.GetType("PRIRORA.FrontPanel.AssignerConfig." + builder, true);
            ((GroupBuilder)Activator.CreateInstance(type, true)).BuildGroups();
        }

        [Fact]
        public void TheTileGroupsStandWhereTheTileAssignmentsLookThemUp()
        {
            InAFreshStart(() =>
            {
                Build("TilesGroups");

                var groups = Singleton<GroupManager>.Instance;
                FunctionGroup master = groups.FindFunctionGroup(new FunctionGroupId("MasterTileFunctions", AssignerRegularity.PerConsole, 0, 0));
                Assert.NotNull(master);
                NetworkFunctionId gain = master.GetFunctionIds().OfType<NetworkFunctionId>().First(f => f.Name == "FaderGain");
                Assert.Equal(AssignerFunctionLocation.AudioServer, gain.Location);
                Assert.NotNull(groups.FindFunctionGroup(new FunctionGroupId("ChanTileBayTestFunctions", AssignerRegularity.PerBay, 1, 0)));
                // The swap manager switches the tile's bay group (bay 0 here) between its bank and tile swap groups.
                FunctionGroup bay = groups.FindFunctionGroup(new FunctionGroupId("ChanTileBayFunctions", AssignerRegularity.PerBay, 0, 0));
                Assert.NotNull(bay);
                Assert.NotNull(groups.FindFunctionGroup(new FunctionGroupId("SwapSwitchGroup.Tile", AssignerRegularity.PerBay, 0, 0)));
                Assert.Contains(new NetworkFunctionId("PrevLayer", AssignerRegularity.PerBay, 0, 0, AssignerFunctionLocation.Here),
                    bay.GetFunctionIds().OfType<NetworkFunctionId>());
                Assert.NotNull(groups.FindFunctionGroup(new FunctionGroupId("ChanTileStripTestFunctions", AssignerRegularity.PerStrip, 1, 0)));
                Assert.NotNull(groups.FindControlGroup(new ControlGroupId("MasterTile.KeypadControls", AssignerRegularity.PerConsole, 0, 0)));
            });
        }
    }
}
