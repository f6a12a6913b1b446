/*
 * Real-valued control ranging 0 to 160 with a default of 0. It uses the reverb pre-delay legends
 * shown as DisplayAs.ValDp, snapshot storage on the owner's AutoSection, and relative master-slave
 * grouping. Each hardware update calls EnableBuilder on the owning BitmapTree.
 */
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ReferenceManager : RealGenericFunction
    {
        private static readonly RealValueEventArgs outputLength = new RealValueEventArgs(0.0);
        private readonly BitmapTree captionMap;

        public ReferenceManager(string activeSession, int parentLock, AssignerRegularity optionsCache, int managerCollection, BitmapTree valuesPosition)
            : base(outputLength, 0.0, 160.0)
        {
            captionMap = valuesPosition;
            // The knob assigner is given maxVal 55.0, even though the function's own range runs to
            // 160.
            SetFunctions(new KnobGenericAssignerFunction(activeSession, optionsCache, parentLock, managerCollection, DisplayAs.ValDp, StandardLegends.ReverbPreDelayLegends, this, false, maxVal: 55.0),
                         new OffsetRealSnapshotStorageGenericStorage(this, captionMap.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeleteAspect()
        {
        }

        protected override void UpdateHardware()
        {
            captionMap.EnableBuilder();
        }
    }
}
