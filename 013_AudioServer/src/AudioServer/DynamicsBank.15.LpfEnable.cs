namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// Dynamics release time control.
    /// </summary>
    internal class AssemblyDictionary : RealGenericFunction
    {
        private readonly AssistantStream rootUserData;

        /// <summary>
        /// Initializes a new instance of the AssemblyDictionary class
        /// </summary>
        public AssemblyDictionary(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, AssistantStream activeNames)
            : base(windowCount, 10.0, 4800.0, Double.NaN, Double.NaN, false)
        {
            this.rootUserData = activeNames;

            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsInt, StandardLegends.DynReleaseLegends, this, false, ScaleType.SkewedLogarithmic, Double.NaN, Double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, 0),
                new OffsetRealSnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// The default of 100 lies inside the 10 to 4800 range, so it needs no clamping.
        /// </summary>
        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(100.0);


        /// <summary>
        /// Handles sending a message or running any other code to update the hardware when the control's value is changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Sends the release value to the hardware after each change.
            rootUserData.GenerateTemplate();
        }
    }
}
