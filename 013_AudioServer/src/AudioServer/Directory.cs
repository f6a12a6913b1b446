/*
 * Ties one real-valued control to a BitmapSettings processor. The constructor wires a percentage
 * knob with the sensitivity legends, offset snapshot storage under the processor's AutoSection and
 * relative master/slave grouping. UpdateHardware traces the current value through
 * BitmapSettings.windowCount and then calls owner.RebuildCondition.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace AudioServer
{
    /// <summary>
    /// <see cref="GenericFunction"/> for modifying the 'Flanger Envelope Sensitivity'.
    /// </summary>
    internal class Directory:RealGenericFunction
    {
        /// <summary>
        /// One static instance holding 50 is shared by every Directory. The base also receives 0
        /// and 100, so the default is the midpoint of that pair.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(50);
        private readonly BitmapSettings owner;


        public Directory(string name,
                                     int regular, 
                                     AssignerRegularity regularity,
                                     int index,
                                     BitmapSettings processor)
            :base(defaultValue, 0, 100) 
        {
            // The constructor reads processor.AutoSection right after this line, so processor
            // cannot be null.
            owner = processor;
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.Percentage, StandardLegends.SensitivityLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, processor.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        #region Override of GenericFunction

        protected override void UpdateHardware()
        {
            BitmapSettings.windowCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "FlangerEnvelopeSensitivityFunction: Update Hardware called with value {0}", CurrentRealValue);
            owner.RebuildCondition();
        }

        #endregion
    }
}
