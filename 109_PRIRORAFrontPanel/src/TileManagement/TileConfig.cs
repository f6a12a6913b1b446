using NetworkTypes = PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.TileManagement
{
    public partial class TileConfig
    {
        /// <summary>
        /// The L500 master tile stands on the L500, L500 Plus, L550 and L550 Plus (the L550s add the
        /// Lx50 control tile, as 249's tile manager tells the models apart).
        /// </summary>
        private ControlSurfaceInfo.TileAssignment AddL500MasterTile(NetworkTypes.TileValueEventArgs tile)
        {
            return new MasterTileAssignment(tile.TileId,
                                            NetworkTypes.Model.L500,
                                            NetworkTypes.Model.L500Plus,
                                            NetworkTypes.Model.L550,
                                            NetworkTypes.Model.L550Plus);
        }

        /// <summary>
        /// The L300 master tile stands on the L300 and, with the Lx50 control tile, the L350.
        /// </summary>
        private ControlSurfaceInfo.TileAssignment AddL300MasterTile(NetworkTypes.TileValueEventArgs tile)
        {
            return new MasterTileAssignment(tile.TileId,
                                            NetworkTypes.Model.L300,
                                            NetworkTypes.Model.L350);
        }
    }
}
