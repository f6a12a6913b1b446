namespace FrontPanel.Shared
{
    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Assigner function for a button that triggers the loading of a recall preset.
    /// </summary>
    /// <remarks>
    /// This is used in conjunction with the LiveSnapshot function to store and recall a snapshot of 
    /// some or all of the elements throughout a console.
    /// </remarks>
    public class GroupTreeRegistryTree : AssignerFunction
    {
        /// <summary>
        /// Internal control that carries presses to the snapshot controller and reports back its
        /// LED state.
        /// </summary>
        private readonly EditorQueueRegistryTree activeUri;
        private readonly string addressLength;

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupTreeRegistryTree"/> class.
        /// </summary>
        /// <param name="urlList">The header path.</param>
        /// <param name="cancelInitialized">The header function, part of the group.</param>
        /// <param name="parentVersion">The header function logical part of the location.</param>
        /// <param name="childUrl">The header function physical part of the location.</param>
        /// <param name="userDataID">The user data ID.</param>
        public GroupTreeRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, string userDataID)
                    : base(urlList, cancelInitialized, parentVersion, childUrl, DisplayAs.Button, LedValueEventArgs.Off, InputValidity.AlwaysValid, OutputValidity.ShowAll)
        {
            // The control path is the header path with ".OnCallPress" appended, at the same
            // location as this function.
            this.activeUri = new EditorQueueRegistryTree(this, urlList + ".OnCallPress", cancelInitialized, parentVersion, childUrl);
            this.addressLength = userDataID;
        }

        /// <summary>
        /// Sends a press to the internal control.
        /// </summary>
        public void BatchBuildGroupAndTestStream()
        {
            // Pressing hides the function again, as the flashing state would otherwise keep it
            // shown.
            this.activeUri.Send(SwitchValueEventArgs.Press);
            this.SetOutputValidity(OutputValidity.NotUsingStates, true);
        }

        /// <summary>
        /// Write-only flag fed by the internal control's LED; only a change raises the event and
        /// alters validity, so repeated identical LED states are ignored.
        /// </summary>
        private bool LoadDomainAndTestStream
        {
            set
            {
                if (this.parentWindow != value)
                {
                    this.parentWindow = value;
                    // The event fires after the field is updated, so handlers see the new state.
                    this.CopyPathAndTestStream(this.parentWindow);
                    if (value)
                    {
                        // While flashing the function is shown and flashes fast; when it stops it
                        // drops back to not using states.
                        this.SendToDisplays(LedValueEventArgs.FastFlash);
                        this.SetOutputValidity(OutputValidity.ShowAll, true);
                    }
                    else
                    {
                        this.SetOutputValidity(OutputValidity.NotUsingStates, true);
                    }
                }
            }
        }

        private bool parentWindow;

        /// <inheritdoc/>
        protected override void Input(ValueEventArgs e)
        {
            // All input goes straight through to the snapshot controller unchanged.
            this.activeUri.Send(e);
        }

        private void CopyPathAndTestStream(bool urlList)
        {
            // Copied to a local so a handler removed between the check and the call cannot cause a
            // null call.
            EventHandler<AddinConverterRegistryTree> d = this.colorAvailable;
            if (d != null)
            {
                // The deassign action is given only while flashing, so a handler can cancel the
                // pending recall; otherwise it is null.
                AddinConverterRegistryTree e = new AddinConverterRegistryTree
                {
                    SetupState = urlList,
                    SetupFunctionName = this.addressLength,
                    LedSelectOnArgs = LedValueEventArgs.FastFlash,
                    DeassignAction = urlList ? BatchBuildGroupAndTestStream : (Action)null
                };
                d(this, e);
            }
        }

        /// <summary>
        /// Occurs when the flashing state of the function changes.
        /// </summary>
        public EventHandler<AddinConverterRegistryTree> colorAvailable;

        /// <summary>
        /// Snapshot controller command input.
        /// </summary>
        private class EditorQueueRegistryTree : AssignerControl
        {
            private readonly GroupTreeRegistryTree rootWrapper;

            public EditorQueueRegistryTree(GroupTreeRegistryTree urlList, string cancelInitialized, AssignerRegularity parentVersion, int childUrl, int userDataID)
                : base(cancelInitialized, parentVersion, childUrl, userDataID)
            {
                this.rootWrapper = urlList;
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // Not Used
            }

            public override void Display(ValueEventArgs e)
            {
                if (e is LedValueEventArgs isFlashing)
                {
                    // Only the both-select-and-total LED status counts as flashing; any other LED
                    // status clears it, and non-LED values are ignored.
                    this.rootWrapper.LoadDomainAndTestStream = (isFlashing.LedStatus == LedStatus.BothSelectAndTotal);
                }
            }
        }

        public class AddinConverterRegistryTree : EventArgs
        {
            public bool SetupState { get; set; }

            public string SetupFunctionName { get; set; }
            public LedValueEventArgs LedSelectOnArgs { get; set; }
            public Action DeassignAction { get; set; }
        }
    }
}
