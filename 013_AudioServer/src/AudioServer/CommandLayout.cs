namespace AudioServer
{
    using System;
    using System.Diagnostics;

    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Hall early reflection size function implementation.  This class simply has to worry about things like its name
    /// legends, default value, min/max no.
    /// </summary>
    class CommandLayout : RealGenericFunction
    {
        private Stub owner;
        /// <summary>
        /// The default of 100 is the centre of the 25 to 175 range, leaving 75 either way.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100.0); // Hard Coded DefaultMagic Number

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandLayout"/> class.
        /// </summary>
        public CommandLayout(string name, int channel, AssignerRegularity regularity, int index, Stub processor)
            : base(defaultValue, 25.0, 175.0, double.NaN, double.NaN, false) // Hard Coded MinMagic Number // Hard Coded MaxMagic Number
        {
            this.owner = processor;
            // Linear knob with one decimal place; legends "ERSz" and "ER Size" run from short to
            // long.
            this.SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, channel, index, DisplayAs.DisplayAsReal, new[] { "ERSz", "ER Size" }, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false),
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
            Stub.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbHallERSizeFunction: Update Hardware called with value {0}", this.CurrentRealValue);
            // Pushes the changed size to the processor after the verbose trace, so the log records
            // each sent value.
            this.owner.FormatStore();
        }
    }
}
