/*
 * Real-valued control for the gated reverb's diffusion, ranging 0 to 100 with a default of 80. It
 * is built from a knob assigner using the reverb diffusion legends, snapshot storage on the
 * owner's AutoSection, and relative master-slave grouping. Each hardware update logs the value and
 * has the owning SelectionSettings write it to DSP.
 */
using System.Diagnostics;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DeviceSerializer : RealGenericFunction
    {
        private static readonly RealValueEventArgs outputLength = new RealValueEventArgs(80D);

        private readonly SelectionSettings captionMap;

        public DeviceSerializer(string activeSession, int parentLock, AssignerRegularity optionsCache, int managerCollection, SelectionSettings valuesPosition)
            : base(outputLength, 0.0, 100.0)
        {
            captionMap = valuesPosition;
            SetFunctions(new KnobGenericAssignerFunction(activeSession, optionsCache, parentLock, managerCollection, DisplayAs.Val, StandardLegends.ReverbDiffusionLegends, this, false),
                         new OffsetRealSnapshotStorageGenericStorage(this, valuesPosition.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void DeleteAspect()
        {
        }

        protected override void UpdateHardware()
        {
            SelectionSettings.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedVerbDiffusionFunction: Update Hardware called with value {0}",
                                          CurrentRealValue);
            // RebuildResource reads this function's value back and divides it by 100, so the
            // default 80 becomes a DiffMul of 0.8.
            captionMap.RebuildResource();
        }
    }
}
