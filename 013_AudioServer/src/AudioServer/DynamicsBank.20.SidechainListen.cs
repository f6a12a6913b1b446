namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// Dynamics filters in switch.
    /// </summary>
    internal class EditorInvoker : BoolGenericFunction
    {
        private readonly AssistantStream rootUserData;

        /// <summary>
        /// Initializes a new instance of the EditorInvoker class
        /// </summary>
        public EditorInvoker(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, AssistantStream activeNames)
            : base(windowCount, false)
        {
            this.rootUserData = activeNames;

            // Labels come from the filters-in legends.
            this.SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, StandardLegends.DynFiltersInLegends, this),
                new SnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new BoolRelativeMasterSlaveGenericGrouping(this));
        }

        private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;


        /// <summary>
        /// Handles sending a message or running any other code to update the hardware when the control's value is changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Sends the switch state to the hardware after each change.
            rootUserData.CloseTreeNode();
        }
    }
}
