/*
 * Sets up the per-console overview screen selections: one switch group picks among five views, and
 * a second picks which kind of output is shown. It also adds one paging function for each view. No
 * control or function groups are built. All of the work happens in BuildSelectionFunctions, which
 * builds the main selections first and the paging functions after them.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.Functions;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.AssignerConfig.GroupBuilders
{
    // Overview
    public class OverviewRootGroups : GroupBuilder
    {
        public OverviewRootGroups( )
        {
        }

        protected override void BuildControlGroups( )
        {
            // NOTE : If no paging, don't need any controls.
        }

        protected override void BuildFunctionGroups( )
        {
            // NOTE : If no paging, don't need any function groups.
        }

        protected override void BuildSelectionFunctions( )
        {
            BuildMainSelectionFunctions( );
            BuildPagingFunctions( );
        }

        private void BuildMainSelectionFunctions( )
        {
            // Each of the five view entries carries a short label and a long label. Only the first
            // entry, the unpadded overview, passes the trailing true.
            NamedSwitchSelectionGroup viewSelectionGroup = new NamedSwitchSelectionGroup( NamedSwitchSelectionGroup.FunctionStorageType.None, false );
            viewSelectionGroup.AddSelectionFunction( "SelectedOverviewViewNoPadding", AssignerRegularity.PerConsole, 0, 0, new string[ ] { "OvrV", "Overview" }, true );
            viewSelectionGroup.AddSelectionFunction( "SelectOverviewInputView", AssignerRegularity.PerConsole, 0, 0, new string[ ] { "In", "Inputs" } );
            viewSelectionGroup.AddSelectionFunction( "SelectOverviewOutputView", AssignerRegularity.PerConsole, 0, 0, new string[ ] { "Out", "Outputs" } );
            viewSelectionGroup.AddSelectionFunction( "SelectOverviewTileView", AssignerRegularity.PerConsole, 0, 0, new string[ ] { "Tile", "Tiles" } );
            viewSelectionGroup.AddSelectionFunction( "SelectOverviewRemoteTileView", AssignerRegularity.PerConsole, 0, 0, new string[ ] { "RmtT", "Remote Tiles" } );

            // Built the same way as the view group but kept separate from it: seven output
            // filters, with All first and the only entry that passes true.
            NamedSwitchSelectionGroup outputSelectionGroup = new NamedSwitchSelectionGroup( NamedSwitchSelectionGroup.FunctionStorageType.None, false );
            outputSelectionGroup.AddSelectionFunction( "DisplayOutputAll", AssignerRegularity.PerConsole, 0, 0, new string[ ] { "All", "All Outputs" }, true );
            outputSelectionGroup.AddSelectionFunction( "DisplayOutputPerAux", AssignerRegularity.PerConsole, 0, 0, new string[ ] { "Aux", "Aux" } );
            outputSelectionGroup.AddSelectionFunction( "DisplayOutputPerMaster", AssignerRegularity.PerConsole, 0, 0, new string[ ] { "MST", "Master" } );
            outputSelectionGroup.AddSelectionFunction( "DisplayOutputPerStem", AssignerRegularity.PerConsole, 0, 0, new string[ ] { "Stem", "Stem" } );
            outputSelectionGroup.AddSelectionFunction( "DisplayOutputPerVca", AssignerRegularity.PerConsole, 0, 0, new string[ ] { "Vca", "Vca" } );
            outputSelectionGroup.AddSelectionFunction( "DisplayOutputPerMatrixChan", AssignerRegularity.PerConsole, 0, 0, new string[ ] { "Mtrx", "Matrix" } );
            outputSelectionGroup.AddSelectionFunction( "DisplayOutputPerSoloChan", AssignerRegularity.PerConsole, 0, 0, new string[ ] { "Solo", "Solo" } );
        }

        /// <summary>
        /// Adds one paging function per view. The names follow the five views above in the same
        /// order: no-padding, inputs, outputs, tiles, remote tiles.
        /// </summary>
        private void BuildPagingFunctions( )
        {
            // Both trailing range arguments are 1, so each function is created with a single
            // value. This fits the notes that no paging controls or groups are needed. No variable
            // keeps the created object.
            new NumberInRangeFunction( "PagingOverviewNoPadding", AssignerRegularity.PerConsole, 0, 0, 1, 1 );
            new NumberInRangeFunction( "PagingOverviewInputs", AssignerRegularity.PerConsole, 0, 0, 1, 1 );
            new NumberInRangeFunction( "PagingOverviewOutputs", AssignerRegularity.PerConsole, 0, 0, 1, 1 );
            new NumberInRangeFunction( "PagingOverviewTiles", AssignerRegularity.PerConsole, 0, 0, 1, 1 );
            new NumberInRangeFunction( "PagingOverviewRemoteTiles", AssignerRegularity.PerConsole, 0, 0, 1, 1 );
        }
    }
}
