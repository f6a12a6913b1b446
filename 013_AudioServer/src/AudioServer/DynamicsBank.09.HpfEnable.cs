namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// Ducking switch.
    /// </summary>
    internal class ClientManager : BoolGenericFunction
    {
        private readonly AssistantStream rootUserData;

        /// <summary>
        /// Initializes a new instance of the ClientManager class
        /// </summary>
        public ClientManager(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, AssistantStream activeNames)
            : base(windowCount, false)
        {
            this.rootUserData = activeNames;

            this.SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this),
                new SnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Single legend, so the long and short labels are the same text.
        /// </summary>
        private static readonly String[] nextUri = new[] { "Duck" };
        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;


        /// <summary>
        /// Handles sending a message or running any other code to update the hardware when the control's value is changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Runs after each value change to push the ducking state to the hardware.
            rootUserData.UncheckForm();
        }
    }
}
