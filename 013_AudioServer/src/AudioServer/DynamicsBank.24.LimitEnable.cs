namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// Limiter enable switch.
    /// </summary>
    internal class BuilderFactory : BoolGenericFunction
    {
        private readonly AssistantStream rootUserData;

        /// <summary>
        /// Initializes a new instance of the BuilderFactory class
        /// </summary>
        public BuilderFactory(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, AssistantStream activeNames)
            : base(windowCount, false)
        {
            this.rootUserData = activeNames;

            this.SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this),
                new SnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Three legends, from shortest to longest, for displays of different widths.
        /// </summary>
        private static readonly String[] nextUri = new[] { "Lmt", "Limit", "Limiter" };
        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;


        /// <summary>
        /// Handles sending a message or running any other code to update the hardware when the control's value is changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Sends the limiter state to the hardware after each change.
            rootUserData.PublishTemplate();
        }
    }
}
