/*
 * Ties a real-valued gain control, shown as precision decibels, to a ClientToken. SetFunctions
 * wires a knob with the FX output gain legends, offset snapshot storage and relative master/slave
 * grouping. UpdateHardware traces through BitmapTree.lockCache and calls owner.ReduceDeployment.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace AudioServer
{
    /// <summary>
    /// <see cref="GenericFunction"/> for modifying the 'Graphic EQ Output Gain'.
    /// </summary>
    internal class MemorySite:RealGenericFunction
    {
        /// <summary>
        /// Shared by every instance. It holds 0, the midpoint of the -10 and 10 passed to the base.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);
        private readonly ClientToken owner;


        /// <summary>
        /// Unlike most functions in this document, regularity comes before regular here. Callers
        /// must pass the arguments in this order.
        /// </summary>
        public MemorySite(string name,
                                     AssignerRegularity regularity,
                                     int regular, 
                                     int index, 
                                     ClientToken processor)
            :base(defaultValue, -10, 10) 
        {
            owner = processor;
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.PrecisionDecibels, StandardLegends.FxOutputGainLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, processor.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        #region Override of GenericFunction

        protected override void UpdateHardware()
        {
            // Logs CurrentRealValue.RealValue, the bare number, rather than the event-args object.
            BitmapTree.lockCache.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "GraphicEQOutputGainFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            owner.ReduceDeployment();
        }

        #endregion
    }
}
