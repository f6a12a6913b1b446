namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// Threshold control.
    /// </summary>
    internal class ControlToken : RealGenericFunction
    {
        private readonly AssistantStream rootUserData;

        /// <summary>
        /// Initializes a new instance of the ControlToken class
        /// </summary>
        public ControlToken(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, AssistantStream activeNames)
            : base(windowCount, -20.0, -1.0, Double.NaN, Double.NaN, false)
        {
            this.rootUserData = activeNames;

            // Reuses the threshold legends, so the label matches the threshold control above.
            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsReal|DisplayAs.DisplayAsReal, StandardLegends.DynThresholdLegends, this, false, ScaleType.Linear, Double.NaN, Double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, 0),
                new OffsetRealSnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(-1.0);


        /// <summary>
        /// Handles sending a message or running any other code to update the hardware when the control's value is changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Pushes the threshold to the hardware after each change.
            rootUserData.RebuildTreeNode();
        }
    }
}
