/*
 * Exposes a lazily created single instance and converts a console bay number into the position of
 * that bay's channel tile before handing network processing to the base class. The position is
 * counted among channel tiles only, in the order returned by OrderTileConfigs.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
namespace GraphicsAssigner
{
    public sealed class ToolbarEditorRegistryTree : DatabaseServiceRegistryTree
    {
        public ToolbarEditorRegistryTree() { }
        public static ToolbarEditorRegistryTree QuoteDisk => InstanceHolder.Instance;
        public void ProcessNetwork(int bayIndex, System.Collections.Generic.IEnumerable<FunctionId> functionIds, NetworkContextRegistryTree context)
        {
            int tileIndex = GetChannelTileIndex(bayIndex);
            base.ProcessNetwork(tileIndex, functionIds, context);
        }
        private static int GetChannelTileIndex(int bayIndex)
        {
            // Stays -1 when no channel tile reports the wanted bay, and that -1 is passed on to
            // the base call unchanged.
            int result = -1;
            PRIRORA.RalneRen.ConsoleHardwareConfiguration.TileConfig[] allTiles = PRIRORA.RalneRen.ConsoleHardwareConfiguration.ConsoleHardwareConfigStore.GetTileConfigs();
            System.Collections.Generic.IEnumerable<PRIRORA.RalneRen.ConsoleHardwareConfiguration.TileConfig> channelTiles = allTiles.Where(IsChannelTile);
            PRIRORA.RalneRen.ConsoleHardwareConfiguration.TileConfig[] orderedTiles = PRIRORA.RalneRen.ConsoleHardwareConfiguration.ConsoleHardwareConfigStore.OrderTileConfigs(channelTiles);
            for (int i = 0; i < orderedTiles.Length; i++)
            {
                int? tileBay = ConsoleHardwareConfigStore.GetBayRegularFromTileId(orderedTiles[i].Id);
                int wantedBay = bayIndex;
                // The first matching tile wins; example: ordered channel tiles on bays 2, 1 and 3
                // with bayIndex 1 give position 1.
                if (tileBay == wantedBay && tileBay != null)
                {
                    result = i;
                    break;
                }
            }
            return result;
        }
        private static bool IsChannelTile(TileConfig tile) => tile.TileType.IsChannelTileType();
        private class InstanceHolder
        {
            internal static readonly ToolbarEditorRegistryTree Instance;
            /// <summary>
            /// Runs on first access to Instance, so the object is built only when QuoteDisk is
            /// first read.
            /// </summary>
            static InstanceHolder()
            {
                Instance = new ToolbarEditorRegistryTree();
            }
        }
    }
}
