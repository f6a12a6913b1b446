/*
 * Exposes a linear decibel knob that starts at -48.0, with -80.0 and 0.0 passed to the base as its
 * limits. Its value is stored through an offset snapshot store on the FormCollection's
 * AutoSection. Every hardware update calls IncreaseDevice on that collection.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Platform;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.AudioServer.Common.HTTPLib;
using PRIRORA.AssignerLib;
using PRIRORA.Routers.Remote;

namespace AudioServer
{
    class GroupDesigner : RealGenericFunction
    {
        readonly FormCollection userDataSet;

        public GroupDesigner(string activeSession,
                AssignerRegularity parentLock,
                int optionsCache,
                int managerCollection,
                FormCollection valuesPosition)
            : base(outputLength, -80.0, 0.0)
        {
            userDataSet = valuesPosition;
            // Up to the 1.0, the knob arguments sit in the same positions as in
            // DockingPaneDictionary's call, where that slot holds propStoreList. The trailing
            // display units, default LinkBehaviour and two flags are extra positional arguments
            // that the other knobs here do not pass.
            SetFunctions(
                new KnobGenericAssignerFunction(
                    activeSession,
                    parentLock,
                    optionsCache,
                    managerCollection,
                    DisplayAs.Decibels,
                    StandardLegends.DynThresholdLegends,
                    this,
                    true,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1.0,
                    DisplayUnits.DecibelsExceptForTrim,
                    default(KnobGenericAssignerFunction.LinkBehaviour),
                    false,
                    true
                ),
                new OffsetRealSnapshotStorageGenericStorage(
                    this,
                    valuesPosition.AutoSection
                ),
                new OffsetRelativeMasterSlaveGenericGrouping(
                    this
                )
            );
        }
        /// <summary>
        /// Because it is static, this is set before the base call uses it.
        /// </summary>
        static readonly RealValueEventArgs outputLength = new RealValueEventArgs(-48.0);

        protected override void UpdateHardware()
        {
            userDataSet.IncreaseDevice();
        }
    }
}
