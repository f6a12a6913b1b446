/*
 * Real-valued control ranging 0 to 100 with a default of 80. It uses the reverb colour legends,
 * snapshot storage on the owner's AutoSection, and relative master-slave grouping. Each hardware
 * update logs the current value through DialogHelper's trace source and then calls SelectStore on
 * the owning DialogHelper, the same object whose AutoSection backs the snapshot storage.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class XmlFileLoader : RealGenericFunction
    {
        private static readonly RealValueEventArgs outputLength = new RealValueEventArgs(80);

        private readonly DialogHelper captionMap;

        public XmlFileLoader(string activeSession, int parentLock, AssignerRegularity optionsCache, int managerCollection, DialogHelper valuesPosition)
            : base(outputLength, 0.0, 100.0)
        {
            captionMap = valuesPosition;
            SetFunctions(new KnobGenericAssignerFunction(activeSession, optionsCache, parentLock, managerCollection, DisplayAs.Val, StandardLegends.ReverbColourLegends, this, false),
                         new OffsetRealSnapshotStorageGenericStorage(this, valuesPosition.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeleteAspect()
        {
        }

        protected override void UpdateHardware()
        {
            DialogHelper.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateVerbColourFunction: Update Hardware called with value {0}",
                                          CurrentRealValue);
            captionMap.SelectStore();
        }
    }
}
