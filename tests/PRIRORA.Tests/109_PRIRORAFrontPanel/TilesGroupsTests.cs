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
using PRIRORA.UIConfig;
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

        [Fact]
        public void TheTileGroupsStandWhereTheTileAssignmentsLookThemUp()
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
                // The strips' number displays read the path map viewer: a fresh one with a map per path (this build's
                // options map none), as its constructor makes them on a console with mapped paths.
                s_theViewer.SetValue(null, null);
                var viewer = new PathNumMapViewer();
                var maps = (Dictionary<AssignerRegularity, PathNumMapViewerControl>)typeof(PathNumMapViewer)
                    .GetField("m_mapViewerControls", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(viewer);
                foreach (var path in PathRegularityConfig.AllPathRegularities.SelectMany(r => new[] { r, AssignerRegularityHelper.GetMasterRegularity(r) }))
                    if (path != AssignerRegularity.NotSet && !maps.ContainsKey(path))
                        maps.Add(path, new PathNumMapViewerControl(path, viewer));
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
                var type = typeof(CueOptionsViewModel).Assembly.GetType("PRIRORA.FrontPanel.AssignerConfig.TilesGroups", true);
                ((GroupBuilder)Activator.CreateInstance(type, true)).BuildGroups();

                var groups = Singleton<GroupManager>.Instance;
                FunctionGroup master = groups.FindFunctionGroup(new FunctionGroupId("MasterTileFunctions", AssignerRegularity.PerConsole, 0, 0));
                Assert.NotNull(master);
                NetworkFunctionId gain = master.GetFunctionIds().OfType<NetworkFunctionId>().First(f => f.Name == "FaderGain");
                Assert.Equal(AssignerFunctionLocation.AudioServer, gain.Location);
                Assert.NotNull(groups.FindFunctionGroup(new FunctionGroupId("ChanTileBayTestFunctions", AssignerRegularity.PerBay, 1, 0)));
                Assert.NotNull(groups.FindFunctionGroup(new FunctionGroupId("ChanTileStripTestFunctions", AssignerRegularity.PerStrip, 1, 0)));
                Assert.NotNull(groups.FindControlGroup(new ControlGroupId("MasterTile.KeypadControls", AssignerRegularity.PerConsole, 0, 0)));
            }
            finally
            {
                s_theSoftKeys.SetValue(null, softKeysBefore);
                s_theViewer.SetValue(null, mapViewerBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
