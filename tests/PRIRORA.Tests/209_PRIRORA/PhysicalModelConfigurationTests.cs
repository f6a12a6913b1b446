using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.RalneRenPlatform
{
    /// <summary>
    /// The front panel's physical model from the surface's tiles (the rule read from PhysicalModelTiles.cfg). The
    /// rule runs only on a console, so it is called here as the configuration calls it with each tile list.
    /// </summary>
    public class PhysicalModelConfigurationTests
    {
        static PhysicalModelConfigurationTests()
        {
            // the rules file is looked for in the config folder first, as in the program
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private static PhysicalModel ModelOf(params TileType[] tileTypes)
        {
            MethodInfo convert = typeof(PhysicalModelConfiguration).GetMethod("ConvertTileListToPhysicalModel", BindingFlags.NonPublic | BindingFlags.Static);
            var tiles = new TileListValueEventArgs(tileTypes.Select(tileType => new TileValueEventArgs { TileType = tileType }).ToList());
            return (PhysicalModel)convert.Invoke(null, new object[] { tiles });
        }

        [Fact]
        public void TheFirstRuleWhoseTilesAreAllOnTheSurfaceGivesTheModel()
        {
            Assert.Equal(PhysicalModel.L350, ModelOf(TileType.LiveChannel, TileType.Lx50Control, TileType.L300Master));
            Assert.Equal(PhysicalModel.L300, ModelOf(TileType.LiveChannel, TileType.L300Master));
            Assert.Equal(PhysicalModel.Unknown, ModelOf(TileType.LiveChannel, TileType.Lx50Control));
        }
    }
}
