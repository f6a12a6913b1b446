namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// Dynamics knee control.
    /// </summary>
    internal class DockingPaneToken : RealGenericFunction
    {
        private readonly AssistantStream rootUserData;

        /// <summary>
        /// Initializes a new instance of the DockingPaneToken class
        /// </summary>
        public DockingPaneToken(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, AssistantStream activeNames)
            : base(windowCount, 0.0, 24.0, 0.01f, Double.NaN, false)
        {
            this.rootUserData = activeNames;

            // The knob shows a real value and the slab shows an integer. Offset grouping adds the
            // same delta to every linked knee.
            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsReal|DisplayAs.DisplayAsReal, StandardLegends.DynKneeLegends, this, false, ScaleType.Linear, Double.NaN, Double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, 0),
                new OffsetRealSnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0.0);


        /// <summary>
        /// Handles sending a message or running any other code to update the hardware when the control's value is changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Pushes the knee value to the hardware after each change.
            rootUserData.DetachProcess();
        }
    }
}
