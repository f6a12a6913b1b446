/*
 * Real-valued control ranging 0 to 100 with a default of 10. It uses a knob assigner with three
 * inline legends, snapshot storage on the owner's AutoSection, and relative master-slave grouping.
 * Each hardware update calls DisableMenu on the owning BitmapTree.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ToolboxType : RealGenericFunction
    {
        private static readonly RealValueEventArgs outputLength = new RealValueEventArgs(10D);
        private readonly BitmapTree captionMap;

        public ToolboxType(string activeSession, int parentLock, AssignerRegularity optionsCache, int managerCollection, BitmapTree valuesPosition)
            : base(outputLength, 0.0, 100.0)
        {
            captionMap = valuesPosition;
            // The legends are given inline here, where the other controls in this project take
            // theirs from StandardLegends.
            SetFunctions(new KnobGenericAssignerFunction(activeSession, optionsCache, parentLock, managerCollection, DisplayAs.Val, new[] { "DmpL", "Damp Lo", "Rev Damp Lo" }, this, false),
                         new OffsetRealSnapshotStorageGenericStorage(this, valuesPosition.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeleteAspect()
        {
        }

        protected override void UpdateHardware()
        {
            captionMap.DisableMenu();
        }

    }
}
