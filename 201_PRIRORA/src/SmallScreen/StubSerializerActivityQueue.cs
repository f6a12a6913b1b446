/*
 * Registers CreateTileAssignment for two tile types, so that each added EQ or dynamics tile gets
 * an ActivityInfoActivityQueue keyed by its tile id. The cast through object throws
 * InvalidCastException unless the assigner is a ConnectedAssigner.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.JalveVik;

namespace SmallScreen
{
	class StubSerializerActivityQueue
	{
		public StubSerializerActivityQueue()
		{
 			var lastCallback = new PRIRORA.ControlSurfaceInfo.TileInfo(((ConnectedAssigner)(object)Assigner.TheAssigner).RemakeRemoteAssignmentsForLocation);
			lastCallback.RegisterTileAddedCallback(TileType.EqGraphEqualiserDspTile, CreateTileAssignment);
			lastCallback.RegisterTileAddedCallback(TileType.DynamicProcessingTile, CreateTileAssignment);
			lastCallback.MonitorControlSurfaceTiles();
		}

		PRIRORA.ControlSurfaceInfo.TileAssignment CreateTileAssignment(TileValueEventArgs args)
		{
			return new ActivityInfoActivityQueue(args.TileId);
		}
	}
}
