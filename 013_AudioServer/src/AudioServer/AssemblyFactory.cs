/*
 * Ties one real-valued control to a StreamSerializer. The constructor wires a percentage knob
 * assigner, snapshot storage under the processor's AutoSection and relative master/slave grouping
 * through SetFunctions. UpdateHardware then traces the current value at Verbose level and calls
 * owner.DisposeResource.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace AudioServer
{
    /// <summary>
    /// <see cref="GenericFunction"/> for modifying the 'Reverb Plate Verb Size'.
    /// </summary>
    internal class AssemblyFactory:RealGenericFunction
    {
        /// <summary>
        /// Static, so one RealValueEventArgs holding 100 is shared by every instance. The base also
        /// receives 1 and 100, where the mix functions pass 0 and 100.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);
        private readonly StreamSerializer owner;


        public AssemblyFactory(string name,
                                     int regular, 
                                     AssignerRegularity regularity,
                                     int index,
                                     StreamSerializer processor)
            :base(defaultValue, 1, 100) 
        {
            // processor must not be null, because SetFunctions below reads processor.AutoSection
            // at once.
            owner = processor;
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.Percentage, StandardLegends.ReverbSizeLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, processor.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        #region Override of GenericFunction

        protected override void UpdateHardware()
        {
            StreamSerializer.windowCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ReverbPlateVerbSizeFunction: Update Hardware called with value {0}", CurrentRealValue);
            owner.DisposeResource();
        }

        #endregion
    }
}
