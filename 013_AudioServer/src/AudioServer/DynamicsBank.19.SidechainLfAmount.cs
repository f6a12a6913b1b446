namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// Dynamics frequency control.
    /// </summary>
    internal class NodeQueue : RealGenericFunction
    {
        private readonly AssistantStream rootUserData;

        /// <summary>
        /// Initializes a new instance of the NodeQueue class
        /// </summary>
        public NodeQueue(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, AssistantStream activeNames)
            : base(windowCount, 20.0, 20000.0, Double.NaN, Double.NaN, false)
        {
            this.rootUserData = activeNames;

            // Factor storage and grouping scale linked values by a ratio instead of an offset. For
            // example, doubling 1000 to 2000 also doubles a linked 500 to 1000.
            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsFreq, StandardLegends.FreqLegends, this, false, ScaleType.SkewedLogarithmic, Double.NaN, Double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, 0),
                new FactorRealSnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new FactorRelativeMasterSlaveGenericGrouping(this));
        }

        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(1000.0);


        /// <summary>
        /// Handles sending a message or running any other code to update the hardware when the control's value is changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Pushes the frequency to the hardware after each change.
            rootUserData.AttachDeployment();
        }
    }
}
