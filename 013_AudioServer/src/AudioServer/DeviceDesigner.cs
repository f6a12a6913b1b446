namespace AudioServer
{
    using System;

    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Hall low damping function implementation.  This class simply has to worry about things like its name
    /// legends, default value, min/max no.
    /// </summary>
    class DeviceDesigner : RealGenericFunction
    {
        private readonly Stub owner;
        /// <summary>
        /// Default of 10 sits near the bottom of the 0 to 100 range, below the high damping default
        /// of 40.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(10.0); // Hard Coded DefaultMagic Number

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceDesigner"/> class.
        /// </summary>
        public DeviceDesigner(string name, int channel, AssignerRegularity regularity, int index, Stub processor)
            : base(defaultValue, 0.0, 100.0, double.NaN, double.NaN, false) // Hard Coded MinMagic Number // Hard Coded MaxMagic Number
        {
            this.owner = processor;
            // Three legends, shortest first, "DmpL", "Damp Lo" and "ER Damp Lo", chosen by display
            // width.
            this.SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, channel, index, DisplayAs.DisplayAsReal, new[] { "DmpL", "Damp Lo", "ER Damp Lo" }, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false),
                new OffsetRealSnapshotStorageGenericStorage(this, processor.AutoSection, null), 
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeployAssistant()
        {
        }

        /// <summary>
        /// Set the properties of an actual function
        /// </summary>
        protected override void UpdateHardware()
        {
            // Pushes the changed low damping value to the processor; no trace is written for this
            // control.
            this.owner.ClearProcess();
        }
    }
}
