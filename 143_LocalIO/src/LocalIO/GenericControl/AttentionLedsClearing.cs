/*
 * Creates a boolean "ClearAttentionLeds" parameter controller for a router card and wires it in
 * two places. It attaches to the card's AttentionClearAll network parameter at normal control
 * level, and its generic function is registered with the global clear-all-attention-LEDs function.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.RouterCard;

namespace LocalIO.GenericControl
{
    internal sealed class AttentionLedsClearing
    {
        private readonly Card041 routerCard;

        private readonly ClearAttentionLedsParameterController clearAttentionLedsController;

        public IControlsParameter<bool> ClearAttentionLedsControl
        {
            get
            {
                return this.clearAttentionLedsController;
            }
        }

        public AttentionLedsClearing(Card041 user, int myData)
        {
            this.routerCard = user;
            this.clearAttentionLedsController = new ClearAttentionLedsParameterController("ClearAttentionLeds", AssignerRegularity.DetailTrace, myData, 0);
            // This must come after the controller field is set, because the
            // ClearAttentionLedsControl property it uses reads that field.
            this.AttachToAttentionClearAll();
            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(((ParameterController)this.clearAttentionLedsController).GenericFunction as BoolGenericFunction);
        }

        private void AttachToAttentionClearAll()
        {
            Parameter netParameter = this.routerCard.AttentionClearAll.NetParameter;
            // A card without a network parameter gets no attachment here, so only the global
            // registration connects it.
            if (netParameter != null)
            {
                netParameter.Attach(this.ClearAttentionLedsControl, ControlLevel.Normal);
            }
        }
    }
}
