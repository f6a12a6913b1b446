namespace AudioServer
{
    using System.Diagnostics;

    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Hall early reflection density function, written from its caller (the hall reverb block Stub, whose
    /// ReplaceForm writes it to the reverb process as 1 / ((value / 100 * 2 + 1) * 0.333333)). Range 0 to 100;
    /// the default 100 is the density the reverb process starts with (1.000001).
    /// </summary>
    class ReverbHallERDensityFunction : RealGenericFunction
    {
        private readonly Stub owner;
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100.0);

        public ReverbHallERDensityFunction(string name, int channel, AssignerRegularity regularity, int index, Stub processor)
            : base(defaultValue, 0.0, 100.0, double.NaN, double.NaN, false)
        {
            this.owner = processor;
            this.SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, channel, index, DisplayAs.DisplayAsReal, new[] { "ERDn", "ER Density" }, this),
                new OffsetRealSnapshotStorageGenericStorage(this, processor.AutoSection, null),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            Stub.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbHallERDensityFunction: Update Hardware called with value {0}", this.CurrentRealValue);
            this.owner.ReplaceForm();
        }
    }
}
