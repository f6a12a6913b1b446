/*
 * Defines an on/off tilt-link switch for a DeploymentContext owner, with the legends Link and Tilt
 * Link. It passes BoolValueEventArgs.True as its initial value, keeps its state per snapshot
 * through the owner's AutoSection and uses link-to-master grouping. Every change calls the owner's
 * ClearOptions with no argument, because unlike the tilt and width functions this switch has no
 * front or rear variant.
 */
using PRIRORA.Assigner;
using PRIRORA.AssignerLib.GenericFunctionModels;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class ReferenceOptions : BoolGenericFunction
    {
        private static readonly string[] legends = { "Link", "Tilt Link" };

        public ReferenceOptions(string id, AssignerRegularity regularity, int regular, int resetId, DeploymentContext appProcBlk)
            : base(BoolValueEventArgs.True, false)
        {
            this.appProcBlk = appProcBlk;
            SetFunctions(
                // assigner function
                new SwitchGenericAssignerFunction(id, regularity, regular, resetId, legends, this),
                // storage
                new SnapshotStorageGenericStorage(this, appProcBlk.AutoSection),
                // linkToMasteringSlave
                new LinkToMasterSlaveGenericGrouping(this)
                );

        }

        readonly DeploymentContext appProcBlk;

        // Called whenever this function changes
        protected override void UpdateHardware()
        {
            appProcBlk.ClearOptions();
        }

    }
}
