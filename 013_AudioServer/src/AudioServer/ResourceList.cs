/*
 * Exposes a real-valued knob setting that starts at the caller's value and is shown with a
 * bandwidth legend. It is stored as an offset in the NodeLayout's snapshot section and grouped
 * with offset-relative master/slave linking. A hardware update passes the assigner's index to
 * NodeLayout.ReduceAspect.
 */
using System.Linq;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ResourceList : RealGenericFunction
    {
        private readonly NodeLayout rootReason;
        /// <summary>
        /// Built once and shared by all instances: each standard bandwidth legend gets " {0}"
        /// appended as a format placeholder.
        /// </summary>
        private static readonly FormattedLegendCache _callingProc = new FormattedLegendCache(StandardLegends.BandwidthLegends.Select(activeSession => activeSession + " {0}").ToArray());

        public ResourceList(string activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, NodeLayout valuesPosition, double firstPath)
            : base(new RealValueEventArgs(firstPath), 0.1, 1.0, double.NaN, double.NaN,false)
        {
            rootReason = valuesPosition;
            // GetLegends receives managerCollection + 1, so a managerCollection of 0 passes 1.
            base.SetFunctions(
                new KnobGenericAssignerFunction(activeSession, parentLock, optionsCache, managerCollection, DisplayAs.LevelSmall, _callingProc.GetLegends(managerCollection + 1), this, showFunctionLegend: false),
                new OffsetRealSnapshotStorageGenericStorage(this, rootReason.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            rootReason.ReduceAspect(this.GenericAssignerFunction.Index);
        }
    }
}
