namespace AudioServer
{
    using System;
    using System.Diagnostics;

    using PRIRORA.Common;
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Gated verb size function implementation.  This class simply has to worry about things like its name
    /// legends, default value, min/max no.
    /// </summary>
    class PageOptions : RealGenericFunction
    {
        private OutlineEditor owner;
        /// <summary>
        /// Shared by every instance, so the 80 default applies to each channel; it must fall inside
        /// the 50 to 200 range set in the constructor.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(80.0); // Hard Coded DefaultMagic Number

        /// <summary>
        /// Initializes a new instance of the <see cref="PageOptions"/> class.
        /// </summary>
        public PageOptions(string name, int channel, AssignerRegularity regularity, int index, OutlineEditor processor)
            : base(defaultValue, 50.0, 200.0, double.NaN, double.NaN, false) // Hard Coded MinMagic Number // Hard Coded MaxMagic Number
        {
            // The owner is kept so UpdateHardware can push each value change to this processor;
            // the storage below also reads its AutoSection.
            this.owner = processor;
            // Knob shows one decimal place on a linear scale with the shared reverb size legends,
            // and edits on grouped channels stay independent.
            this.SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, channel, index, DisplayAs.Decimal, StandardLegends.ReverbSizeLegends, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Specified, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false),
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
            // Verbose trace of the value being sent, useful when matching console moves to
            // processor updates.
            OutlineEditor.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedVerbSizeFunction: Update Hardware called with value {0}", this.CurrentRealValue);
            // Every accepted value change reaches the processor here; skipping this call leaves
            // the hardware on its previous size.
            this.owner.ResolveDatabase();
        }
    }
}
