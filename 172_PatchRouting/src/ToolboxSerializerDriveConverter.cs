/*
 * Provides a console-wide assigner function that lets displays browse patch routing files. Display
 * input is passed to the browser, while SendBrowseData and ReportError send data and errors back
 * out to the displays. A listener on the showfile command details channel clears the browser's
 * store when a clear command arrives, and a nested creator sets how each file item is named.
 */
using System;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;

using PRIRORA.Severity;

using PRIRORA.StatusBarLib;

namespace PatchRouting
{
    /// <summary>
    /// Assigner function that offers a file browser for patch routing files.
    /// </summary>
    internal class ToolboxSerializerDriveConverter : AssignerFunction, IFileBrowserDisplayHandler
    {
        private readonly SymbolSiteDriveConverter browser;

        #region Construction

        /// <summary>
        /// Constructs a patch routing assigner function.
        /// </summary>
        public ToolboxSerializerDriveConverter(string name, AssignerRegularity regularity, int channel, 
            int subChannel, ValueEventArgs initialValue = null, InputValidity inputValidity = DefaultInputValidity, OutputValidity outputValidity = DefaultOutputValidity,
            DisplayUnits displayUnits = DisplayUnits.DisplayUnitsUnknown, LedColourType ledColour = LedColourType.White, bool enabled = true)
            : base(name, regularity, channel, subChannel, DisplayAs.DisplayAsRoutingConfig, initialValue, 
                inputValidity, outputValidity, displayUnits, ledColour, enabled)
        {
            // The function itself is passed as the display handler, and the nested name creator
            // controls how file items are labelled.
            browser = new SymbolSiteDriveConverter(this, new TeltanexLoaderDriveConverter(), true);

            browser.UpdateBrowser();

            // The listener is registered after the browser exists, since its handler calls the
            // browser.
            RegisterShowfileListener();
        }

        #region Overridden functions

        protected override void Input(ValueEventArgs e)
        {
            browser.InputFromDisplay(e);
        }

        #endregion
        #region IFileBrowserDisplayHandler Members

        public void SendBrowseData(ValueEventArgs guiData)
        {
            SendToDisplays(guiData);
        }

        public void ReportError(string errorStr)
        {
            AllSendMessage( new ErrorMsgEventArgs(errorStr));
        }

        #endregion

        #endregion

        #region Events
        private void RegisterShowfileListener()
        {
            AutoEventAssignerControl commandAssignersStatusListener =
                new AutoEventAssignerControl("PatchRoutingShowfileCommandStatusListener", AssignerRegularity.PerConsole);
            commandAssignersStatusListener.DisplayChanged += OnShowfileCommandChanged;
            // The listener is assigned by name to the ShowfileCommandDetails channel, console-wide
            // on channel 0, sub-channel 0, at this location.
            Assigner.TheAssigner.AssignByName(commandAssignersStatusListener, "ShowfileCommandDetails",
                AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
        }

        private void OnShowfileCommandChanged(object sender, EventArgs e)
        {
            // Only a Clear command clears the store; any other event type or command is ignored.
            if (e is CommandDetailsValueEventArgs commandArgs
             && commandArgs.CmdType == CommandType.Clear)
            {
                browser.DisposeStore();
            }
        }
        #endregion


        #region Classes

        public class TeltanexLoaderDriveConverter : DisplayNameCreator
        {
            public TeltanexLoaderDriveConverter()
            {
            }

            public override void MakeDisplayName(DirItem di)
            {
                // LastIndexOf gives -1 when the name has no dot.
                SetNameAndExtension(di, di.ItemName.LastIndexOf('.'));

                // Directories show their own name, while files show the display name held in their
                // metadata.
                di.UIName = di.IsDirectoryType ? di.ItemName : di.ItemMetaData.DisplayName;
            }
        }

        #endregion
    }
}
