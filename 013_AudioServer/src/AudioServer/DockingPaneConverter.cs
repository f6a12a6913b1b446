/*
 * Ties one real-valued percentage control to a BookmarkDesigner. SetFunctions installs a knob with
 * the FX mix legends, offset snapshot storage under the processor's AutoSection and relative
 * master/slave grouping. Each UpdateHardware traces the current value at Verbose level and then
 * calls owner.PublishVector.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace AudioServer
{
    /// <summary>
    /// <see cref="GenericFunction"/> for modifying the 'Chorus Stereo Mix'.
    /// </summary>
    internal class DockingPaneConverter:RealGenericFunction
    {
        /// <summary>
        /// Shared by all instances. It holds 100, the upper of the 0 and 100 passed to the base.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100);
        private readonly BookmarkDesigner owner;


        public DockingPaneConverter(string name,
                                     int regular, 
                                     AssignerRegularity regularity,
                                     int index,
                                     BookmarkDesigner processor)
            :base(defaultValue, 0, 100) 
        {
            // processor must be non-null, since its AutoSection is read in the next statement.
            owner = processor;
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.Percentage, StandardLegends.FxMixLegends, this),
                new OffsetRealSnapshotStorageGenericStorage(this, processor.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        #region Override of GenericFunction

        protected override void UpdateHardware()
        {
            BookmarkDesigner.windowCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "ChorusStereoMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            owner.PublishVector();
        }

        #endregion
    }
}
