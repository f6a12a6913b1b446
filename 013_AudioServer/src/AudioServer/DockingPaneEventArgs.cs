/*
 * Ties an RtaSpeed enum control to a TeltanexToken. It wires an enum assigner with the speed
 * legends, plain snapshot storage under the processor's AutoSection and linked master/slave
 * grouping, not the offset and relative kinds the real functions use. UpdateHardware traces the
 * selected enum value and calls owner.ExitProcess.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;


namespace AudioServer
{
    /// <summary>
    /// <see cref="GenericFunction"/> for modifying the 'Rta Speed'.
    /// </summary>
    internal class DockingPaneEventArgs:EnumGenericFunction<RtaSpeed>
    {
        /// <summary>
        /// Reading the const DefaultSpeed, declared below, is safe here: a const is fixed at
        /// compile time and does not depend on the order of static initialisation. The result is
        /// Off.
        /// </summary>
        private static readonly EnumValueEventArgs<RtaSpeed> defaultValue = new EnumValueEventArgs<RtaSpeed>(DefaultSpeed);
        private readonly TeltanexToken owner;
        private const RtaSpeed DefaultSpeed= RtaSpeed.Off;

        public DockingPaneEventArgs(string name,
                                     int regular, 
                                     AssignerRegularity regularity,
                                     int index,
                                     TeltanexToken processor)
            :base(defaultValue)
        {
            // The constructor reads processor.AutoSection next, so processor must not be null.
            owner = processor;
            SetFunctions(
                new EnumGenericAssignerFunction<RtaSpeed>(name, regularity, regular, index, StandardLegends.SpeedLegends, this),
                new SnapshotStorageGenericStorage(this, processor.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        #region Override of GenericFunction

        protected override void UpdateHardware()
        {
            TeltanexToken.windowCount.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "RtaSpeedFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
            owner.ExitProcess();
        }
        #endregion
    }
}
