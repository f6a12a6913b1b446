/*
 * Assigns a control-surface tile for the small screen through three group assigners. Path controls
 * and encoders follow the selected path, and page selection is a static group. Each names a
 * control group, a normal function group and a test-function group, all per-console with zero
 * indexes. The two path-following assigners share one selected-path function id located on the
 * front panel. DoAssignment passes the tile's test mode to each assigner, and the constructor
 * calls it once after building all three.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.ControlSurfaceInfo;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.GroupAssigners;

namespace SmallScreen
{
    class SmallScreenTileAssignment : TileAssignment
    {
        private readonly TileSelectedPathGroupAssigner encoderAssigner;
        private readonly TileSelectedPathGroupAssigner pathAssigner;
        private readonly TileStaticGroupAssigner pageSelectionAssigner;
        public SmallScreenTileAssignment(int tileId)
            :base(tileId)
        {
            // Shared by the path and encoder assigners, so both follow the same selected path.
            var selectedPathNetworkFunctionId = new NetworkFunctionId("SmallScreenSelectedPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.FrontPanel);
            pathAssigner = new TileSelectedPathGroupAssigner("ControlTile.PathControls", AssignerRegularity.PerConsole, 0, 0, "ControlTile.PathFunctions", "ControlTile.PathTestFunctions",
                AssignerRegularity.PerConsole, 0, selectedPathNetworkFunctionId,new FunctionGroupId("ControlTile.BlankPathFunctions", AssignerRegularity.PerConsole, 0, 0));
            pageSelectionAssigner = new TileStaticGroupAssigner("ControlTile.PathControls.PageSelection", AssignerRegularity.PerConsole, 0, 0, "ControlTile.PathFunctions.PageSelection", AssignerRegularity.PerConsole, 0, 0,
                "ControlTile.PathTestFunctions.PageSelection",AssignerRegularity.PerConsole, 0, 0);
            // Its last group id is the encoder function group itself, while the path assigner
            // names a separate blank group.
            encoderAssigner = new TileSelectedPathGroupAssigner("ControlTile.PathControls.Encoders", AssignerRegularity.PerConsole, 0, 0, "ControlTile.PathFunctions.Encoders",
                "ControlTile.PathTestFunctions.Encoders", AssignerRegularity.PerConsole, 0, selectedPathNetworkFunctionId,new FunctionGroupId("ControlTile.PathFunctions.Encoders", AssignerRegularity.PerConsole, 0, 0));
            // Called after all three fields are set, so each assigner gets the current test mode.
            DoAssignment();
        }

        protected override sealed void DoAssignment()
        {
            // Each assigner is null-checked, so a call made before the constructor has assigned
            // one skips that assigner.
            if (pathAssigner != null)
            {
                pathAssigner.SetTestMode(InTestMode);
            }
            if (pageSelectionAssigner != null)
            {
                pageSelectionAssigner.SetTestMode(InTestMode);
            }
            if (encoderAssigner != null)
            {
                encoderAssigner.SetTestMode(InTestMode);
            }
        }
    }
}
