namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// External sidechain switch.
    /// </summary>
    internal class ServerProvider : BoolGenericFunction
    {
        private readonly AssistantStream rootUserData;

        /// <summary>
        /// Initializes a new instance of the ServerProvider class
        /// </summary>
        public ServerProvider(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, AssistantStream activeNames)
            : base(windowCount, false)
        {
            this.rootUserData = activeNames;

            this.SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, StandardLegends.ExtSidechainLegends, this),
                new SnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;


        /// <summary>
        /// Handles sending a message or running any other code to update the hardware when the control's value is changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Sends the sidechain state to the hardware after each change.
            rootUserData.ViewPlugin();
        }
    }
}
