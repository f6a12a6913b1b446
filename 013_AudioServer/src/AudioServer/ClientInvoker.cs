/*
 * Exposes a real-valued knob shown in seconds on a logarithmic scale. It starts at 1.0, with 0.03
 * and 100.0 passed to the base as its other two limits, and stores its value through an offset
 * snapshot store on the FormType's AutoSection. Every hardware update calls SearchFunction on that
 * same FormType.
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
    class ClientInvoker : RealGenericFunction
    {
        readonly FormType userDataSet;

        public ClientInvoker(string activeSession,
                AssignerRegularity parentLock,
                int optionsCache,
                int managerCollection,
                FormType valuesPosition)
            : base(outputLength, 0.03, 100.0)
        {
            userDataSet = valuesPosition;
            SetFunctions(
                new KnobGenericAssignerFunction(
                    activeSession,
                    parentLock,
                    optionsCache,
                    managerCollection,
                    DisplayAs.Seconds,
                    StandardLegends.DynAttackLegends,
                    this,
                    false,
                    ScaleType.Logarithmic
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
        /// Being static, this is initialized before any constructor runs, so the base call above
        /// can use it even though it is declared later in the class.
        /// </summary>
        static readonly RealValueEventArgs outputLength = new RealValueEventArgs(1.0);

        protected override void UpdateHardware()
        {
            userDataSet.SearchFunction();
        }
    }
}
