/*
 * Exposes a real-valued mix control through a knob assigner, snapshot storage built from the
 * parent's CloneForm, and relative master/slave grouping; it starts at 100, with 0 and 100 passed
 * after the initial value. Each hardware update traces the value at verbose level and then calls
 * RemoveSelection on the parent ProcessResolver.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Diagnostics;
using PRIRORA.AudioServer.Remote;

namespace AudioServer
{
    internal class ClientStream: RealGenericFunction
    {
        private ProcessResolver parentFilter;

        /// <summary>
        /// The field is static, so every instance starts from this same argument object holding
        /// 100.
        /// </summary>
        private static readonly RealValueEventArgs nextQuery = new RealValueEventArgs (100d);

        public ClientStream (string name, int generatorCache, AssignerRegularity regularity, int displayUri, ProcessResolver parentFilter):
            base(nextQuery, 0d, 100d)
        {
            this.parentFilter = parentFilter;
            SetFunctions 
            (
                new KnobGenericAssignerFunction (name, regularity, generatorCache, displayUri, DisplayAs.ReverbHall, StandardLegends.FxMixLegends, this), 
                new OffsetRealSnapshotStorageGenericStorage (this, parentFilter.CloneForm), 
                new OffsetRelativeMasterSlaveGenericGrouping (this)
            );
        }

        private void OnValueSet()
        {
            parentFilter.RemoveSelection();
        }
        protected override void UpdateHardware ()
        {
            ProcessResolver.rootGenerator.TraceEvent(TraceEventType.Verbose, 0, "ReverbHallMixFunction: Update Hardware called with value {0}", CurrentRealValue);
            OnValueSet ();
        }
    }
}
