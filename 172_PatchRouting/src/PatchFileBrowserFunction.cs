using PRIRORA.TalbeVik.Platform.FileSystem;

namespace PatchRouting
{
    /// <summary>
    /// Creates the file browser function for the PatchRouting Project
    /// </summary>
    internal class PatchFileBrowserFunction : PRIRORA.AssignerLib.AssignerFunction, PRIRORA.TalbeVik.Platform.FileSystem.IFileBrowserDisplayHandler
    {
        /// <summary>
        /// The controlling class for the Patching Application
        /// </summary>
        private readonly AspectFactoryEditorSerializer fileBrowser;

        /// <summary>
        /// Commands the Patching Application
        /// </summary>
        /// <param name="functionName">the function name</param>
        /// <param name="regularity">the assigner regularity</param>
        /// <param name="location">the location of the function</param>
        /// <param name="subLocation">the sub location of the function</param>
        /// <param name="initialValue">the initial value</param>
        /// <param name="inputValidity">the input validity</param>
        /// <param name="outputValidity">the output validity</param>
        /// <param name="displayUnits">the display units</param>
        /// <param name="ledColour">the LED colour</param>
        /// <param name="enabled">whether the function is enabled</param>
        public PatchFileBrowserFunction(string functionName, PRIRORA.NetworkTypes.AssignerRegularity regularity, int location, int subLocation, PRIRORA.NetworkTypes.ValueEventArgs initialValue = null, PRIRORA.NetworkTypes.InputValidity inputValidity = PRIRORA.NetworkTypes.InputValidity.InputValid, PRIRORA.NetworkTypes.OutputValidity outputValidity = PRIRORA.NetworkTypes.OutputValidity.OutputValid, PRIRORA.NetworkTypes.DisplayUnits displayUnits = PRIRORA.NetworkTypes.DisplayUnits.DisplayUnitsUnknown, PRIRORA.NetworkTypes.LedColourType ledColour = PRIRORA.NetworkTypes.LedColourType.NotSet, bool enabled = true)
            : base(functionName, regularity, location, subLocation, PRIRORA.NetworkTypes.DisplayAs.Display | PRIRORA.NetworkTypes.DisplayAs.SettingsViewer, initialValue, inputValidity, outputValidity, displayUnits, ledColour, enabled)
        {
            // The browser must exist before UpdateBrowser is called and before any command event
            // can reach OnCommandDetailsChanged.
            this.fileBrowser = new AspectFactoryEditorSerializer(this, new PatchFileDisplayNameCreator(), true);

            this.fileBrowser.UpdateBrowser();
            // The subscription starts only after the first browser update.
            this.SubscribeToCommandStatus();
        }

        /// <summary>
        /// Takes the received front panel message
        /// </summary>
        /// <param name="e">the message received</param>
        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            // All front panel input is passed straight to the browser.
            this.fileBrowser.InputFromDisplay(e);
        }

        /// <summary>Sends a MessageEventArgs to GUI outputs.</summary>
        /// <param name="guiData">The args to send.</param>
        public void SendBrowseData(PRIRORA.NetworkTypes.ValueEventArgs guiData)
        {
            this.SendToDisplays(guiData);
        }

        /// <summary> Tells the user that an error has occurred. </summary>
        /// <param name="errorStr">The Error message to be reported.</param>
        public void ReportError(string errorStr)
        {
            // Provide user notification of an error.
            this.AllSendMessage(new PRIRORA.NetworkTypes.ErrorMsgEventArgs(errorStr, PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
        }

        /// <summary>
        /// Listens for show file command details
        /// </summary>
        private void SubscribeToCommandStatus()
        {
            // Command List.
            PRIRORA.AssignerLib.AutoEventAssignerControl listener = new PRIRORA.AssignerLib.AutoEventAssignerControl("PatchRoutingShowfileCommandStatusListener", PRIRORA.NetworkTypes.AssignerRegularity.Low, 0, 0);
            // The handler is attached before AssignByName, so an event raised while assigning is
            // not missed.
            listener.DisplayChanged += this.OnCommandDetailsChanged;

            PRIRORA.AssignerLib.Assigner.TheAssigner.AssignByName(listener, "ShowfileCommandDetails", PRIRORA.NetworkTypes.AssignerRegularity.Lowest, 0, 0, PRIRORA.NetworkTypes.AssignerFunctionLocation.Local);
        }

        /// <summary>
        /// Handles changes to the show file command details
        /// </summary>
        /// <param name="sender">the sender object</param>
        /// <param name="e">the event generated</param>
        private void OnCommandDetailsChanged(object sender, System.EventArgs e)
        {
            if (e is PRIRORA.NetworkTypes.CommandDetailsValueEventArgs details && details.CmdType == PRIRORA.NetworkTypes.CommandType.PatchDataChanged)
            {
                // Only the PatchDataChanged command reacts; every other command type and every
                // other kind of event args is ignored.
                this.fileBrowser.CloseRegistry();
            }
        }

        /// <summary> Creates the Display File Names. </summary>
        public class PatchFileDisplayNameCreator : PRIRORA.TalbeVik.Platform.FileSystem.DisplayNameCreator
        {
            /// <summary> Makes a Display Name from a DirItem. </summary>
            /// <param name="di"> The DirItem in question. </param>
            public override void MakeDisplayName(PRIRORA.NetworkTypes.DirItem di)
            {
                // This splits at the last dot, so "a.b.csv" gives the extension "csv". A name with
                // no dot passes -1.
                this.SetNameAndExtension(di, di.ItemName.LastIndexOf('.'));

                // Directories show their raw item name. Files show the display name from their
                // metadata.
                di.UIName = di.IsDirectoryType ? di.ItemName : di.ItemMetaData.DisplayName;
            }
        }
    }
}
