/*
 * Presents a file browser as a list-box assigner function. Input from a display goes to the
 * browser, and the browser returns list data and errors through the two IFileBrowserDisplayHandler
 * methods, which forward them to displays and messages. The constructor fills the browser and then
 * listens for command status. When a LoadAccessControlList command is reported, the browser is
 * rebuilt.
 */
using System;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

using EventArgs = System.EventArgs;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;
namespace PatchRouting
{
    /// <summary>
    /// Browser Assigner provides a subset of file operations in a directory to allow features to be built in an Assigner
    /// </summary>
    internal class SolutionScopeActivityQueue : AssignerFunction, IFileBrowserDisplayHandler
    {
        /// <summary>
        /// The browser is created with this object as its display handler, so its output comes back
        /// through SendBrowseData and ReportError.
        /// </summary>
        private readonly ResourceFactoryActivityQueue fileBrowser;
        public SolutionScopeActivityQueue(string name, AssignerRegularity regularity, 
                                        int index, int subIndex, 
                        ValueEventArgs initialValue = default(ValueEventArgs),
                        InputValidity inputValidity = InputValidity.InputValid,
                        OutputValidity outputValidity = OutputValidity.OutputValid, DisplayUnits units = DisplayUnits.DisplayUnitsUnknown,
                        LedColourType ledColour = LedColourType.Green, bool enabled = true)
            : base(name, regularity, index, subIndex, DisplayAs.ListBox,
                   initialValue, inputValidity, outputValidity, units, ledColour, enabled)
        {
            fileBrowser = new ResourceFactoryActivityQueue(this, new CommandTableActivityQueue(), true);
            // The browser is filled before LoadTemplate subscribes, so fileBrowser is already set
            // when OnCommandDetails first runs.
            fileBrowser.UpdateBrowser();
            LoadTemplate();
        }
        protected override void Input(ValueEventArgs e)
        {
            // Every display input is handed to the browser unchanged.
            fileBrowser.InputFromDisplay(e);
        }

        /// <see cref="IFileBrowserDisplayHandler.SendBrowseData"/>
        public void SendBrowseData(ValueEventArgs guiData)
        {
            SendToDisplays(guiData);
        }

        /// <see cref="IFileBrowserDisplayHandler.ReportError"/>
        public void ReportError(string errorStr)
        {
            // Errors go to all displays as a status message of normal duration.
            AllSendMessage(new ErrorMsgEventArgs(errorStr, MsgAssignerArgs.StatusMessageDuration.Normal));
        }

        private void LoadTemplate()
        {
             // Listener at index 0, sub-index 0 for command status values; its DisplayChanged
             // event drives OnCommandDetails.
             var assigner = new AutoEventAssignerControl("PatchRoutingShowfileCommandStatusListener", 
                                                        AssignerRegularity.CommandStatus,0,0);
            assigner.DisplayChanged += OnCommandDetails;
            // Binds the listener locally to the "ShowfileCommandDetails" function so command
            // details reach it.
            Assigner.TheAssigner.AssignByName(assigner, "ShowfileCommandDetails", AssignerRegularity.GetData, 0, 0, AssignerFunctionLocation.Local);
        }
        private void OnCommandDetails(object sender, EventArgs e)
        {
            // Events of other types, and other command types, are ignored.
            if (e is CommandDetailsValueEventArgs && ((CommandDetailsValueEventArgs)e).CmdType == CommandType.LoadAccessControlList)
            {
                fileBrowser.RebuildAspect();
            }
        }
        /// <see cref="DisplayNameCreator">DisplayNameCreator basic</see>
        public class CommandTableActivityQueue : DisplayNameCreator
        {
            public CommandTableActivityQueue()
            {
            }

            /// <summary>
            /// Add UI name (with possible extra formatting) to directory list
            /// </summary>
            /// <remarks>
            /// <see cref="IDisplayNameCreator.MakeDisplayName"/>
            /// </remarks>
            /// <param name="di"><see cref="DirItem"/></param>
            public override void MakeDisplayName(DirItem di)
            {
                // Passes the position of the last '.', which is -1 when the name has no dot.
                SetNameAndExtension(di,di.ItemName.LastIndexOf('.'));
                // Directories show their item name; files show the display name from their
                // metadata.
                di.UIName = di.IsDirectoryType ? (di.ItemName) : (di.ItemMetaData.DisplayName);
            }
        }
    }
}
