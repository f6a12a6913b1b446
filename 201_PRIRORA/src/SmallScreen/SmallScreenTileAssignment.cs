/*
 * Wires three tile group assigners for the SmallScreen control tile and keeps their test mode in
 * step with the base TileAssignment. Two of them follow the selected path, are given the global
 * SmallScreenSelectedPath function as their required state, and fall back to a no-selection group.
 * The page-selection assigner maps static groups. The constructor builds all three and then calls
 * DoAssignment to apply the current InTestMode.
 */
#region Using Directives

using PRIRORA.ControlSurfaceInfo;
using PRIRORA.GraphicsAssignerLib.GroupAssigners;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

#endregion Using Directives

namespace SmallScreen
{
    internal class SmallScreenTileAssignment : TileAssignment
    {
        #region Fields

        private readonly TileSelectedPathGroupAssigner pageFourAssignment;
        private readonly TileStaticGroupAssigner initialScreenAssignment;
        private readonly TileSelectedPathGroupAssigner lastScreenAssignment;

        #endregion Fields

        #region Constructors

        public SmallScreenTileAssignment(int headerOffset) : base(headerOffset)
        {
            // Passed as selectedControlRequiredState to both selected-path assigners, at global
            // regularity and ROM location.
            var hold = new NetworkFunctionId(
                "SmallScreenSelectedPath",
                AssignerRegularity.Global,
                location: AssignerFunctionLocation.Rom);

            // With nothing selected, this assigner falls back to the BlankPathFunctions group at
            // cue regularity.
            pageFourAssignment = new TileSelectedPathGroupAssigner(
                "ControlTile.PathControls",
                AssignerRegularity.Global,
                outputGroupName: "ControlTile.PathFunctions",
                routeGroupName: "ControlTile.PathTestFunctions",
                selectedControlRegularity: AssignerRegularity.Global,
                selectedControlRequiredState: hold,
                noSelectionState: new
                    FunctionGroupId(
                        "ControlTile.BlankPathFunctions",
                        AssignerRegularity.Cue));

            initialScreenAssignment = new TileStaticGroupAssigner(
                "ControlTile.PathControls.PageSelection",
                AssignerRegularity.Global,
                outputGroupName: "ControlTile.PathFunctions.PageSelection",
                outputGroupNameRegularity: AssignerRegularity.Global,
                testGroupName: "ControlTile.PathTestFunctions.PageSelection",
                testGroupNameRegularity: AssignerRegularity.Global);

            // Unlike the page-four assigner, this one uses its own Encoders output group, at
            // global regularity, as its no-selection state.
            lastScreenAssignment = new TileSelectedPathGroupAssigner(
                "ControlTile.PathControls.Encoders",
                AssignerRegularity.Global,
                outputGroupName: "ControlTile.PathFunctions.Encoders",
                routeGroupName: "ControlTile.PathTestFunctions.Encoders",
                selectedControlRegularity: AssignerRegularity.Global,
                selectedControlRequiredState: hold,
                noSelectionState: new
                    FunctionGroupId(
                        "ControlTile.PathFunctions.Encoders",
                        AssignerRegularity.Global));

            // Applies the current test mode once all three fields are assigned.
            DoAssignment();
        }

        #endregion

        #region Methods and Properties

        /// <summary>
        /// Sealed, so subclasses cannot change how test mode is passed on; each non-null assigner
        /// receives the base InTestMode. The null checks mean a call made while the fields are
        /// still unassigned does nothing.
        /// </summary>
        protected sealed override void DoAssignment()
        {
            if (pageFourAssignment != null)
            {
                pageFourAssignment.SetTestMode(InTestMode);
            }

            if (initialScreenAssignment != null)
            {
                initialScreenAssignment.SetTestMode(InTestMode);
            }

            if (lastScreenAssignment != null)
            {
                lastScreenAssignment.SetTestMode(InTestMode);
            }
        }

        #endregion
    }
}
