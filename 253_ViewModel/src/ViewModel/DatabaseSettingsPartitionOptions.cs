/*
 * Builds a "Path Live" menu tree with one child per index of three assigner regularities, each
 * child holding a "Tx Mode" submenu with Rehearsal and On Air press-and-hold items. Each call to
 * AllocateEditor builds a fresh tree, and nothing is cached between calls.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework;

namespace ViewModel
{
    internal sealed class DatabaseSettingsPartitionOptions : FileAttributePartitionOptions
    {
        public DatabaseSettingsPartitionOptions()
            : base()
        {
        }

        internal MenuListNode AllocateEditor()
        {
            /* Path Live node */
            MenuListNode pathLiveMenu = DisposeAssembly( "Path Live" );
            // Maps each regularity to the label prefix of its children; the outer loop visits
            // these three pairs in the dictionary's enumeration order.
            Dictionary<AssignerRegularity, string> startingPoints = new Dictionary<AssignerRegularity, string>();
            startingPoints.Add( AssignerRegularity.GlobalRegular, "Path Live Global" );
            startingPoints.Add( AssignerRegularity.StudioOnly, "Studio" );
            startingPoints.Add( AssignerRegularity.MainsAndStudio, "Control Monitor" );

            foreach ( KeyValuePair<AssignerRegularity, string> startingPoint in startingPoints )
            {
                AssignerRegularity regular = startingPoint.Key;
                var startVal = startingPoint.Value;

                foreach ( int i in AssignerRegularityHelper.AllRegulars( regular ) )
                {
                    // The index is appended only when the regularity has more than one instance,
                    // so index 2 of a multi-instance regularity gives "Control Monitor 2", while a
                    // single-instance one keeps the bare prefix.
                    String menuItemName = startVal + ( AssignerRegularityHelper.NumRegulars( regular ) > 1 ? " " + i.ToString() : string.Empty );
                    MenuListNode pathLiveItems = DisposeAssembly( menuItemName );

                    /* TX mode node */
                    MenuListNode txModeMenu = DisposeAssembly( "Tx Mode" );
                    // Shared trailing label for both Tx Mode items, for example "Studio: Tx Mode "
                    // with its trailing space kept.
                    String entryName = menuItemName + ": Tx Mode ";

                    // Both items pass the loop index i and are restricted to hard keys.
                    SoftKeyFunctionMenuItem rehearsalModeItem = new SoftKeyFunctionMenuItem( "Rehearsal", "PressHold.TransmissionModeRehearsalOnOff", regular,
                    i, 0, AssignerFunctionLocation.HardKeyOnly, false, entryName );
                    txModeMenu.AddChild( new FunctionMenuListNode( rehearsalModeItem ) );

                    SoftKeyFunctionMenuItem onAirModeItem = new SoftKeyFunctionMenuItem( "On Air", "PressHold.TransmissionModeOnAirOnOff", regular,
                    i, 0, AssignerFunctionLocation.HardKeyOnly, false, entryName );
                    txModeMenu.AddChild( new FunctionMenuListNode( onAirModeItem ) );

                    pathLiveItems.AddChild( txModeMenu );

                    pathLiveMenu.AddChild( pathLiveItems );
                }
            }

            return pathLiveMenu;
        }
    }
}
