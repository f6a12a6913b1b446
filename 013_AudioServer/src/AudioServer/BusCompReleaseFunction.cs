/*
 * Holds the compressor's release time as an enum setting that starts at PointOneSec, with the
 * dynamics release legends, snapshot storage under the owner's AutoSection and master/slave
 * grouping. When the hardware needs updating it traces the current value and calls the owning
 * BusComp's release update, which reads it back and writes rate-dependent release coefficients.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class BusCompReleaseFunction : EnumGenericFunction<BusCompRelease>
    { 
        private readonly BusComp m_OwningGenericFunction;
        private const BusCompRelease m_InitialValue = BusCompRelease.PointOneSec;
        /// <summary>
        /// Static, so every release function shares one event-args object built from PointOneSec.
        /// </summary>
        private static readonly EnumValueEventArgs<BusCompRelease> eventArgs = EnumValueEventArgs<BusCompRelease>.GetEnumValueEventArgs(m_InitialValue);

        public BusCompReleaseFunction(string functionName, int _level, AssignerRegularity libraryId, int slotId, BusComp owner) : base(eventArgs, null, false)
        {
            this.m_OwningGenericFunction = owner;

            this.SetFunctions(new EnumGenericAssignerFunction<BusCompRelease>(functionName, libraryId, _level, slotId, StandardLegends.DynReleaseLegends, this, DisplayAs.DisplayAsEnum),
                              new SnapshotStorageGenericStorage(this, owner.AutoSection, null),
                              new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            BusComp.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "BusCompReleaseFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
            // The owner's update reads CurrentEnumValue back from this object and the current
            // sample rate from settings.
            this.m_OwningGenericFunction.ListPane();
        }
    }
}
