namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// Dynamics make-up gain control.
    /// </summary>
    internal class OutlineConverter : RealGenericFunction
    {
        private readonly AssistantStream rootUserData;

        /// <summary>
        /// Initializes a new instance of the OutlineConverter class
        /// </summary>
        public OutlineConverter(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, AssistantStream activeNames)
            : base(windowCount, 0.0, 19.0, Double.NaN, Double.NaN, false)
        {
            this.rootUserData = activeNames;

            // Offset grouping adds the same gain change to every linked control. Values are still
            // bounded by 0 and 19.
            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsReal | DisplayAs.DisplayAsReal, StandardLegends.DynMakeUpGainLegends, this, false, ScaleType.Linear, Double.NaN, Double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, 0),
                new OffsetRealSnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0.0);


        /// <summary>
        /// Handles sending a message or running any other code to update the hardware when the control's value is changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Pushes the make-up gain to the hardware after each change.
            rootUserData.InsertActivator();
        }
    }
}
