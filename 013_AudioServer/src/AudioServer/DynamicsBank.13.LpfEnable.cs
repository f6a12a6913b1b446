namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// Dynamics peak mode switch.
    /// </summary>
    internal class DirectoryOptions : BoolGenericFunction
    {
        private readonly AssistantStream rootUserData;

        /// <summary>
        /// Initializes a new instance of the DirectoryOptions class
        /// </summary>
        public DirectoryOptions(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, AssistantStream activeNames)
            : base(windowCount, false)
        {
            this.rootUserData = activeNames;

            // Labels come from the shared peak mode legends, not a local array.
            this.SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, StandardLegends.DynPeakModeLegends, this),
                new SnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;


        /// <summary>
        /// Handles sending a message or running any other code to update the hardware when the control's value is changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Sends the peak mode state to the hardware after each change.
            rootUserData.DisconnectPath();
        }
    }
}
