/*
 * Once constructed, watches control-surface tiles and creates a SmallScreenTileAssignment for each
 * LiveControl or Lx50Control tile that is added. TileInfo is also given the connected assigner's
 * method for remaking remote assignments.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkTypes;
using PRIRORA.ControlSurfaceInfo;

namespace SmallScreen
{
    class ProjectLoaderDriveConverter
    {
        public ProjectLoaderDriveConverter()
        {
            // The cast throws InvalidCastException if the global assigner is not a
            // ConnectedAssigner.
            TileInfo tileInfo = new(((ConnectedAssigner)Assigner.TheAssigner).RemakeRemoteAssignmentsForLocation);
            tileInfo.RegisterTileAddedCallback(TileType.LiveControl, CreateTileAssignment);
            tileInfo.RegisterTileAddedCallback(TileType.Lx50Control, CreateTileAssignment);
            // Both callbacks are registered before monitoring starts.
            tileInfo.MonitorControlSurfaceTiles();
        }

        private TileAssignment CreateTileAssignment(TileValueEventArgs e)
        {
            return new SmallScreenTileAssignment(e.TileId);
        }
    }
}
