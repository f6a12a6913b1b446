namespace AudioServer
{
    using System;
    using System.Diagnostics;

    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Hall early reflection curve function implementation.  This class simply has to worry about things like its name
    /// legends, default value, min/max no.
    /// </summary>
    class TemplateList : RealGenericFunction
    {
        private Stub owner;
        /// <summary>
        /// The default of 100 sits at the top of the 0 to 100 range, so a reset puts the curve at
        /// its maximum.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100.0); // Hard Coded DefaultMagic Number

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateList"/> class.
        /// </summary>
        public TemplateList(string name, int channel, AssignerRegularity regularity, int index, Stub processor)
            : base(defaultValue, 0.0, 100.0, double.NaN, double.NaN, false) // Hard Coded MinMagic Number // Hard Coded MaxMagic Number
        {
            // Owner must be set before SetFunctions, since the snapshot storage is built from its
            // AutoSection.
            this.owner = processor;
            // Legends run from shortest to longest, "ERCv" then "ER Curve", so a display can
            // choose the one that fits its width.
            this.SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, channel, index, DisplayAs.DisplayAsReal, new[] { "ERCv", "ER Curve" }, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false),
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
            Stub.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbHallERCurveFunction: Update Hardware called with value {0}", this.CurrentRealValue);
            // Pushes the new curve value to the reverb processor; the trace above runs first so
            // the log shows the value before the send.
            this.owner.ExitToolbox();
        }
    }
}
