/*
 * Holds the compressor's ratio as an enum setting that starts at Two, with the dynamics ratio
 * legends, snapshot storage under the owner's AutoSection and master/slave grouping. When the
 * hardware needs updating it traces the current value and calls the owning BusComp's ratio update,
 * which reads that value back and writes the offset and gain coefficients.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class BusCompRatioFunction : EnumGenericFunction<BusCompRatio>
    {
        private readonly BusComp m_OwningGenericFunction;
        private const BusCompRatio m_InitialValue = BusCompRatio.Two;
        /// <summary>
        /// Static, so every ratio function shares one event-args object built from the initial
        /// value Two.
        /// </summary>
        private static readonly EnumValueEventArgs<BusCompRatio> eventArgs = EnumValueEventArgs<BusCompRatio>.GetEnumValueEventArgs(m_InitialValue);

        public BusCompRatioFunction(string functionName, int _level, AssignerRegularity libraryId, int slotId, BusComp owner)
            : base(eventArgs, null, false)
        {
            this.m_OwningGenericFunction = owner;

            this.SetFunctions(new EnumGenericAssignerFunction<BusCompRatio>(functionName, libraryId, _level, slotId, StandardLegends.DynRatioLegends, this, DisplayAs.DisplayAsEnum),
                              new SnapshotStorageGenericStorage(this, owner.AutoSection, null),
                              new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            BusComp.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "BusCompRatioFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
            // The owner's update reads CurrentEnumValue back from this object, so nothing is
            // passed in.
            this.m_OwningGenericFunction.CopyReference();
        }
    }
}
