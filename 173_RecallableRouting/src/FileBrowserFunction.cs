/*
 * Exposes a file browser to displays as an assigner function. The constructor builds the browser
 * with this object as its display handler and a naming rule for entries, refreshes it, then starts
 * listening for showfile command details on this console. Display input is handed straight to the
 * browser. Browse data and error text go back out through SendBrowseData and ReportError. A
 * user-load command disables the browser's client.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;

namespace RecallableRouting
{
    internal class FileBrowserFunction : AssignerFunction, IFileBrowserDisplayHandler
    {
        private readonly ToolbarListConditionSet fileBrowser;

        public FileBrowserFunction(string name, AssignerRegularity regularity, int group, int index, ValueEventArgs initialValue = null,
                                                InputValidity inputValidity = DefaultInputValidity, OutputValidity outputValidity = DefaultOutputValidity, DisplayUnits units = DisplayUnits.DisplayUnitsUnknown, LedColourType ledColour = LedColourType.NotSet, bool assignable = true)
                : base(name, regularity, group, index, DisplayAs.DisplayAsRoutingConfig, initialValue, inputValidity, outputValidity, units, ledColour, assignable)
        {
            fileBrowser = new ToolbarListConditionSet(this, new DisplayNameMaker(), true);
            fileBrowser.UpdateBrowser();
            ListenForShowfileCommands();
        }

        protected override void Input( ValueEventArgs e )
        {
            fileBrowser.InputFromDisplay( e );
        }

        public void SendBrowseData( ValueEventArgs guiData )
        {
            SendToDisplays( guiData );
        }

        public void ReportError( string errorStr )
        {
            // Errors go out as short-duration error messages rather than to the browser's own
            // display data.
            AllSendMessage( new ErrorMsgEventArgs( errorStr, MsgAssignerArgs.StatusMessageDuration.Short ) );
        }

        private void ListenForShowfileCommands()
        {
            // The listener is per console and is assigned by name to "ShowfileCommandDetails" at
            // index 0, 0 in this location. Its DisplayChanged event is where command changes
            // arrive, and the handler is attached before the assignment is made.
            var assignedTo = new AutoEventAssignerControl( "RecallableRoutingShowfileCommandStatusListener", AssignerRegularity.PerConsole );
            assignedTo.DisplayChanged += OnCommandDetailsChanged;
            Assigner.TheAssigner.AssignByName( assignedTo, "ShowfileCommandDetails", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here );
        }

        private void OnCommandDetailsChanged(object sender, EventArgs e)
        {
            // Other command types and other event argument types are ignored.
            if ( e is CommandDetailsValueEventArgs && ((CommandDetailsValueEventArgs)e).CmdType == CommandType.UserLoad )
            {
                fileBrowser.DisableClient();
            }
        }

        public class DisplayNameMaker : DisplayNameCreator
        {
            public DisplayNameMaker()
            {
            }

            public override void MakeDisplayName( DirItem di )
            {
                // LastIndexOf gives -1 for a name with no '.', and the position of the last dot
                // for a name such as "a.b.csv".
                SetNameAndExtension( di, di.ItemName.LastIndexOf('.') );
                // Directories show their item name, while files show the display name taken from
                // their metadata.
                di.UIName = di.IsDirectoryType ? di.ItemName : di.ItemMetaData.DisplayName;
            }
        }
    }
}
