/*
 * Ties one real-valued percentage control to a StreamSerializer. SetFunctions wires a knob with
 * the FX mix legends, snapshot storage under the processor's AutoSection and relative master/slave
 * grouping. On UpdateHardware the current value is traced at Verbose level and owner.PublishVector
 * is called.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace AudioServer
{
    /// <summary>
    /// <see cref="GenericFunction"/> for modifying the 'Reverb Plate Mix'.
    /// </summary>
    internal class ConditionSerializer:RealGenericFunction
    {
        /// <summary>
        /// One static RealValueEventArgs holding 100 is shared by all instances. With the base pair
        /// 0 and 100, the default sits at the top of that pair.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);
        private readonly StreamSerializer owner;


        public ConditionSerializer(string name,
                                     int regular, 
                                     AssignerRegularity regularity,
                                     int index,
                                     StreamSerializer processor)
            :base(defaultValue, 0, 100) 
        {
            // Because processor.AutoSection is read in the next statement, a null processor throws
            // here rather than later in UpdateHardware.
            owner = processor;
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.Percentage, StandardLegends.FxMixLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, processor.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        #region Override of GenericFunction

        protected override void UpdateHardware()
        {
            StreamSerializer.windowCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ReverbPlateMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            owner.PublishVector();
        }

        #endregion
    }
}
