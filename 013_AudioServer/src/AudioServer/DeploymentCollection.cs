/*
 * Exposes an on/off switch that defaults to false. Its state goes to a snapshot store on the
 * FormType's AutoSection and is grouped through a bool relative master/slave grouping. Every
 * hardware update calls DeleteForm on that FormType.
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
    class DeploymentCollection : BoolGenericFunction
    {
        readonly FormType userDataSet;

        public DeploymentCollection(string activeSession,
                AssignerRegularity parentLock,
                int optionsCache,
                int managerCollection,
                FormType valuesPosition)
            : base(outputLength, false)
        {
            userDataSet = valuesPosition;
            SetFunctions(
                new SwitchGenericAssignerFunction(
                    activeSession,
                    parentLock,
                    optionsCache,
                    managerCollection,
                    StandardLegends.DynAutoMakeUpGainLegends,
                    this
                ),
                new SnapshotStorageGenericStorage(
                    this,
                    valuesPosition.AutoSection
                ),
                new BoolRelativeMasterSlaveGenericGrouping(
                    this
                )
            );
        }
        /// <summary>
        /// This is a shared static default, ready before any constructor uses it in the base call.
        /// </summary>
        static readonly BoolValueEventArgs outputLength = BoolValueEventArgs.False;

        protected override void UpdateHardware()
        {
            // This runs for both true and false, because the current value is not checked here,
            // unlike ActivatorStream, which acts only on true.
            userDataSet.DeleteForm();
        }
    }
}
