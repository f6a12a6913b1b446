namespace RecallableRouting
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.TalbeVik.FileSystem;

    using System;
    using System.Linq;

    /// <summary>
    /// The Embedded Assigner.
    /// </summary>
    internal class PaneProviderDatabaseEditor : AssignerFunction, IFileBrowserDisplayHandler
    {
        /// <summary>
        /// The file browser.
        /// </summary>
        private readonly ReferenceProviderDatabaseEditor fileBrowser;

        /// <summary>
        /// Initializes a new instance of the <see cref="PaneProviderDatabaseEditor"/> class.
        /// </summary>
        /// <param name="address">
        /// Address of this assigner.
        /// </param>
        /// <param name="regularity">
        /// Regularity.
        /// </param>
        /// <param name="io">
        /// Io.
        /// </param>
        /// <param name="subHost">
        /// SubHost.
        /// </param>
        /// <param name="eventData">
        /// Event Data.
        /// </param>
        /// <param name="inputValidity">
        /// Input Validity.
        /// </param>
        /// <param name="outputValidity">
        /// Output Validity.
        /// </param>
        /// <param name="unitSymbol">
        /// Symbols to apply to the event data.
        /// </param>
        /// <param name="ledMeterColor">
        /// Indicates which color to use for LED Meters.
        /// </param>
        /// <param name="userDataEnabled">
        /// Indicates if user authentication is available.
        /// </param>
        public PaneProviderDatabaseEditor(string address, AssignerRegularity regularity, int io, int subHost, ValueEventArgs eventData = null, InputValidity inputValidity = InputValidity.AlwaysValid, OutputValidity outputValidity = OutputValidity.NeverValid, DisplayUnits unitSymbol = DisplayUnits.NoUnits, LedColourType ledMeterColor = LedColourType.NoneColor, bool userDataEnabled = true)
            : base(address, regularity, io, subHost, DisplayAs.ShowfileMenu, eventData, inputValidity, outputValidity, unitSymbol, ledMeterColor, userDataEnabled)
        {
            // The browser is created with this assigner as its display handler, so its output goes
            // back through SendBrowseData and ReportError.
            this.fileBrowser = new ReferenceProviderDatabaseEditor(this, new DockingPaneConverterDatabaseEditor(), true);
            // Fills the browser once at construction so the menu has content before any display
            // input arrives.
            this.fileBrowser.UpdateBrowser();

            // Subscribes to showfile command details so the tree can be dropped after each
            // showfile load.
            this.DisableIcon();
        }

        /// <summary>
        /// Receive event data from other assigners and VT display input.
        /// </summary>
        /// <param name="e">Value event data.</param>
        protected override void Input(ValueEventArgs e)
        {
            // All display input is forwarded to the browser; this assigner does not interpret it
            // itself.
            this.fileBrowser.InputFromDisplay(e);
        }

        /// <summary>
        /// Send the Browse Data.
        /// </summary>
        /// <param name="guiData">
        /// The Data to pass to the Gui.
        /// </param>
        public void SendBrowseData(ValueEventArgs guiData)
        {
            this.SendToDisplays(guiData);
        }

        /// <summary>
        /// Report an Error.
        /// </summary>
        /// <param name="errorStr">Error Message.</param>
        public void ReportError(string errorStr)
        {
            this.AllSendMessage(new ErrorMsgEventArgs(errorStr, MsgAssignerArgs.StatusMessageDuration.Short));
        }

        /// <summary>
        /// Disable the icon in the showfile chooser.
        /// </summary>
        private void DisableIcon()
        {
            // A separate control assigner listens for showfile commands; its DisplayChanged event
            // drives RemoveTreeNode.
            var assigner = new AutoEventAssignerControl(
                "RecallableRoutingShowfileCommandStatusListener",
                AssignerRegularity.MediumLoad);

            // Subscribe before assigning by name so that no change raised during assignment is
            // missed.
            assigner.DisplayChanged += this.RemoveTreeNode;

            Assigner.TheAssigner.AssignByName(assigner, "ShowfileCommandDetails", AssignerRegularity.LowLoad);
        }

        /// <summary>
        /// Remove the tree node to force it to be rebuilt.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Event parameters.</param>
        private void RemoveTreeNode(object sender, EventArgs e)
        {
            // Events that are not command details are ignored, as are commands other than a
            // showfile load.
            var showfileSent = e as CommandDetailsValueEventArgs;
            var bankSent = showfileSent;
            if (showfileSent == null || bankSent.CmdType != CommandType.ShowfileLoad)
            {
                return;
            }
            
            // Remove tree nodes to force them to reload 
            // the next time the Showfile menu loads.
            this.fileBrowser.SaveTreeNode();
        }

        /// <summary>
        /// Product specific converter to convert DirItems to nice names.
        /// </summary>
        public class DockingPaneConverterDatabaseEditor : DisplayNameCreator
        {
            /// <summary>
            /// Make the display name from the directory item.
            /// </summary>
            /// <param name="di">Directory item to create display name from.</param>
            public override void MakeDisplayName(DirItem di)
            {
                // Splits the item name at its last dot; a name with no dot passes -1.
                this.SetNameAndExtension(di, di.ItemName.LastIndexOf('.'));

                // Directories show their raw name, while files show the display name from their
                // metadata.
                di.UIName = di.IsDirectoryType ? di.ItemName : di.ItemMetaData.DisplayName;
            }
        }
    }
}
