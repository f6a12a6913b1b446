/*
 * Builds, when constructed, the tile-info object that watches the control-surface tiles, and maps
 * each tile type to a factory that turns tile event data into a tile assignment. The constructor
 * subscribes general tile configuration to the object's Configure event. It then registers one
 * callback per tile type and starts monitoring last. Channel tiles read strip layout from
 * channel-specific event data. LiveControl and Lx50Control share one control factory. Master tiles
 * are built with the console models they accept, and misc-function tiles get an empty assignment.
 */
using System.Diagnostics;
using NetworkTypes = PRIRORA.NetworkTypes;
using Assigner = PRIRORA.AssignerLib.Assigner;
using PRIRORA.Severity;
using PRIRORA.FrontPanel.Shared.TileManagement;
using PRIRORA.FrontPanel.Shared;

namespace PRIRORA.FrontPanel.TileManagement
{
    public partial class TileConfig
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("TileConfig");

        public TileConfig()
        {
            // The cast requires Assigner.TheAssigner to be a ConnectedAssigner; any other assigner
            // type throws InvalidCastException here, before any callback is registered.
            var tileInfo = new ControlSurfaceInfo.TileInfo(((AssignerNetworked.ConnectedAssigner)Assigner.TheAssigner).RemakeRemoteAssignmentsForLocation);
            tileInfo.Configure += GeneralTileConfiguration.Configure;

            tileInfo.RegisterTileAddedCallback(NetworkTypes.TileType.LiveChannel, AddChannelTile);
            tileInfo.RegisterTileAddedCallback(NetworkTypes.TileType.LiveControl, AddControlTile);
            tileInfo.RegisterTileAddedCallback(NetworkTypes.TileType.Lx50Control, AddControlTile);

            tileInfo.RegisterTileAddedCallback(NetworkTypes.TileType.L500Master, AddL500MasterTile);
            tileInfo.RegisterTileAddedCallback(NetworkTypes.TileType.L100Master, AddL100MasterTile);
            tileInfo.RegisterTileAddedCallback(NetworkTypes.TileType.L200Master, AddL200MasterTile);
            tileInfo.RegisterTileAddedCallback(NetworkTypes.TileType.L300Master, AddL300MasterTile);
            tileInfo.RegisterTileAddedCallback(NetworkTypes.TileType.L450Master, AddL450MasterTile);
            tileInfo.RegisterTileAddedCallback(NetworkTypes.TileType.L650Master, AddL650MasterTile);
            tileInfo.RegisterTileAddedCallback(NetworkTypes.TileType.LiveMiscFuncTile, AddLiveMiscFuncTile);

            // Every tile-type callback and the Configure handler are attached before this call, so
            // they are already in place when monitoring begins.
            tileInfo.MonitorControlSurfaceTiles();
        }

        private ControlSurfaceInfo.TileAssignment AddChannelTile(NetworkTypes.TileValueEventArgs tile)
        {
            // Only channel-specific event data carries the bay, strip count and strip offset that
            // a channel assignment needs.
            if (tile is NetworkTypes.ChanTileValueEventArgs chan)
                return new ChanTileAssignment(chan.TileId, chan.BayRegular, chan.NumStrips, chan.StripOffset);

            // Any other event-data type reaching the channel factory is logged as an error rather
            // than thrown.
            s_trace.TraceEvent(TraceEventType.Error, 0, $"Expecting chan tile data for a chan tile.");

            // Null means no assignment is created for this tile.
            return null;
        }

        private ControlSurfaceInfo.TileAssignment AddControlTile(NetworkTypes.TileValueEventArgs tile)
        {
            return new ControlTileAssignment(tile.TileId);
        }

        private ControlSurfaceInfo.TileAssignment AddL100MasterTile(NetworkTypes.TileValueEventArgs tile)
        {
            // An L100 master tile is valid for both the L100 and L100Plus models, so both are
            // passed.
            return new MasterTileAssignment(tile.TileId,
                                            NetworkTypes.Model.L100,
                                            NetworkTypes.Model.L100Plus);
        }

        private ControlSurfaceInfo.TileAssignment AddL200MasterTile(NetworkTypes.TileValueEventArgs tile)
        {
            // Same pattern as L100: the plain and Plus models share one master tile assignment.
            return new MasterTileAssignment(tile.TileId,
                                            NetworkTypes.Model.L200,
                                            NetworkTypes.Model.L200Plus);
        }

        private ControlSurfaceInfo.TileAssignment AddL450MasterTile(NetworkTypes.TileValueEventArgs tile)
        {
            // Only a single model is listed for L450, unlike the L100 and L200 tiles.
            return new MasterTileAssignment(tile.TileId,
                                            NetworkTypes.Model.L450);
        }

        private ControlSurfaceInfo.TileAssignment AddL650MasterTile(NetworkTypes.TileValueEventArgs tile)
        {
            return new MasterTileAssignment(tile.TileId,
                                            NetworkTypes.Model.L650);
        }

        private ControlSurfaceInfo.TileAssignment AddLiveMiscFuncTile(NetworkTypes.TileValueEventArgs tile)
        {
            // Misc-function tiles get an empty assignment that carries only the tile id.
            return new EmptyTileAssignment(tile.TileId);
        }
    }
}
