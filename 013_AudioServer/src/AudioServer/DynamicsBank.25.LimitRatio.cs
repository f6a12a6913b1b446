namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// Release time control.
    /// </summary>
    internal class TeltanexProvider : RealGenericFunction
    {
        private readonly AssistantStream rootUserData;

        /// <summary>
        /// Initializes a new instance of the TeltanexProvider class
        /// </summary>
        public TeltanexProvider(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, AssistantStream activeNames)
            : base(windowCount, 10.0, 1000.0, Double.NaN, Double.NaN, false)
        {
            this.rootUserData = activeNames;

            // Reuses the release legends and the log scale of the other release control.
            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsInt, StandardLegends.DynReleaseLegends, this, false, ScaleType.SkewedLogarithmic, Double.NaN, Double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, 0),
                new OffsetRealSnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(100.0);


        /// <summary>
        /// Handles sending a message or running any other code to update the hardware when the control's value is changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Pushes the value to the hardware after each change.
            rootUserData.CloneProject();
        }
    }
}
