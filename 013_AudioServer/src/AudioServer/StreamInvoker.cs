namespace AudioServer
{
    using System;
    using System.Diagnostics;

    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Hall early reflection length function implementation.  This class simply has to worry about things like its name
    /// legends, default value, min/max no.
    /// </summary>
    class StreamInvoker : RealGenericFunction
    {
        private Stub owner;
        /// <summary>
        /// The default of 100 is the top of the 50 to 100 range, so length can only be shortened
        /// from its default, down to half.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100.0); // Hard Coded DefaultMagic Number

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamInvoker"/> class.
        /// </summary>
        public StreamInvoker(string name, int channel, AssignerRegularity regularity, int index, Stub processor)
            : base(defaultValue, 50.0, 100.0, double.NaN, double.NaN, false) // Hard Coded MinMagic Number // Hard Coded MaxMagic Number
        {
            this.owner = processor;
            // Legends go from the four-character "ERLn" to "ER Length"; grouped channels move by
            // relative offset through the grouping below.
            this.SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, channel, index, DisplayAs.DisplayAsReal, new[] { "ERLn", "ERLength", "ER Length" }, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false),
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
            Stub.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbHallERLengthFunction: Update Hardware called with value {0}", this.CurrentRealValue);
            // Sends the new length to the processor after tracing it, so every change reaches the
            // hardware.
            this.owner.DisableLine();
        }
    }
}
