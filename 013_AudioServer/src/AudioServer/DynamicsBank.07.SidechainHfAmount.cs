namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// Dynamics hold time control.
    /// </summary>
    internal class DriveList : RealGenericFunction
    {
        /// <summary>
        /// Section object kept for the hardware update, and whose AutoSection picks the snapshot
        /// section.
        /// </summary>
        private readonly AssistantStream rootUserData;

        /// <summary>
        /// Initializes a new instance of the DriveList class
        /// </summary>
        public DriveList(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, AssistantStream activeNames)
            : base(windowCount, 0.0, 1000.0, 1.0, Double.NaN, false)
        {
            this.rootUserData = activeNames;

            // Symmetrical log scale and integer display. Offset storage and grouping move linked
            // controls by the same amount they change.
            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsInt, StandardLegends.DynHoldLegends, this, false, ScaleType.SkewedLogarithmic, Double.NaN, Double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, 0),
                new OffsetRealSnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0.0);


        /// <summary>
        /// Handles sending a message or running any other code to update the hardware when the control's value is changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Called every time the value changes, including changes from snapshot recall or group
            // links.
            rootUserData.ListDevice();
        }
    }
}
