namespace AudioServer
{
    using System;

    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Hall high damping function implementation.  This class simply has to worry about things like its name
    /// legends, default value, min/max no.
    /// </summary>
    class ResourceService : RealGenericFunction
    {
        private readonly Stub owner;
        /// <summary>
        /// Default of 40 lies in the 0 to 100 range; snapshot storage keeps the value as an offset
        /// from it.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(40.0); // Hard Coded DefaultMagic Number

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceService"/> class.
        /// </summary>
        public ResourceService(string name, int channel, AssignerRegularity regularity, int index, Stub processor)
            : base(defaultValue, 0.0, 100.0, double.NaN, double.NaN, false) // Hard Coded MinMagic Number // Hard Coded MaxMagic Number
        {
            this.owner = processor;
            // Three legends, shortest first, let the console pick "DmpH", "Damp Hi" or "ER Damp
            // Hi" by available space.
            this.SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, channel, index, DisplayAs.DisplayAsReal, new[] { "DmpH", "Damp Hi", "ER Damp Hi" }, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false),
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
            // Pushes the changed high damping value to the processor; this control writes no trace
            // line, unlike its siblings.
            this.owner.SearchNode();
        }
    }
}
