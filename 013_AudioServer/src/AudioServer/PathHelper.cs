/*
 * Ties a real-valued percentage control to a PartitionStream. SetFunctions wires a knob with
 * inline band-mix legends, offset snapshot storage under the processor's AutoSection and relative
 * master/slave grouping. UpdateHardware traces the current value through
 * PartitionStream.windowCount and calls owner.DetachQueue.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace AudioServer
{
    /// <summary>
    /// <see cref="GenericFunction"/> for modifying the 'Chorus Band Mix'.
    /// </summary>
    internal class PathHelper:RealGenericFunction
    {
        /// <summary>
        /// Shared by all instances. It holds 50, the middle of the 0 and 100 passed to the base.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(50);
        private readonly PartitionStream owner;


        public PathHelper(string name,
                                     int regular, 
                                     AssignerRegularity regularity,
                                     int index,
                                     PartitionStream processor)
            :base(defaultValue, 0, 100) 
        {
            owner = processor;
            // Each instance builds its own legend array, short label first and long label second.
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.Percentage, new[] { "BMix", "Band Mix" }, this),
                new OffsetRealSnapshotStorageGenericStorage(this, processor.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        #region Override of GenericFunction

        protected override void UpdateHardware()
        {
            PartitionStream.windowCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ChorusBandSplitBandMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            owner.DetachQueue();
        }

        #endregion
    }
}
