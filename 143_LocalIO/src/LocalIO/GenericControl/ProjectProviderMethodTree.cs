/*
 * Links a card's clear-all attention LED parameter to a bool controller for the card number, and
 * registers that controller's generic function with the global clear-all function. The attach
 * happens first and only if the card exposes a net parameter; the registration happens either way.
 */
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl.Functions;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Permissions;

namespace LocalIO.GenericControl
{
    internal sealed class ProjectProviderMethodTree
    {
        private readonly Card041 outputCollection;
        private readonly ClearAttentionLedsParameterController childWrapper;

        public ProjectProviderMethodTree(Card041 outputCollection, int childWrapper)
        {
            this.outputCollection = outputCollection;
            this.childWrapper = new ClearAttentionLedsParameterController("ClearAttentionLeds", AssignerRegularity.Absolute, childWrapper, 0);
            CheckDatabase();
            // The as-cast gives null if the generic function is not a BoolGenericFunction, and
            // that value is what gets registered.
            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(this.childWrapper.GenericFunction as PRIRORA.GenericFunctionLib.BoolGenericFunction);
        }

        public IControlsParameter<bool> RebuildServer
        {
            get
            {
                return childWrapper;
            }
        }

        private void CheckDatabase()
        {
            var m = outputCollection.AttentionClearAll.NetParameter;
            // A missing net parameter leaves the controller unattached without error; otherwise it
            // is attached at write control level.
            if (m != null)
                m.Attach(RebuildServer, ControlLevel.Write);
        }
    }
}
