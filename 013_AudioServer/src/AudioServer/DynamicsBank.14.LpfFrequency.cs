namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// Dynamics range control.
    /// </summary>
    internal class OptionsSerializer : RealGenericFunction
    {
        private readonly AssistantStream rootUserData;

        /// <summary>
        /// Initializes a new instance of the OptionsSerializer class
        /// </summary>
        public OptionsSerializer(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, AssistantStream activeNames)
            : base(windowCount, -80.0, 0.0, Double.NaN, Double.NaN, false)
        {
            this.rootUserData = activeNames;

            // The two extra trailing flags set this knob apart from the other dynamics knobs. The
            // true flag after this also differs from theirs.
            this.SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsReal | DisplayAs.DisplayAsReal, nextUri, this, true, ScaleType.Linear, Double.NaN, Double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown, 0, false, true),
                new OffsetRealSnapshotStorageGenericStorage(this, rootUserData.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        /// <summary>
        /// Short legend first, then the long one.
        /// </summary>
        private static readonly String[] nextUri = new[] { "Rng", "Range" };
        private static readonly RealValueEventArgs windowCount = new RealValueEventArgs(0.0);


        /// <summary>
        /// Handles sending a message or running any other code to update the hardware when the control's value is changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Pushes the range value to the hardware after each change.
            rootUserData.AllocateNode();
        }
    }
}
