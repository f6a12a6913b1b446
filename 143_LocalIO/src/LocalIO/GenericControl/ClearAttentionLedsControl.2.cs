/*
 * Creates the clear-attention-LEDs controller for one router card and attaches it to the card's
 * AttentionClearAll network parameter. It also registers the controller's generic function with
 * the global clear-all function, so clearing can come from this card or from the global control.
 */
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;

namespace LocalIO.GenericControl
{
    internal sealed class ClearAttentionLedsControl
    {
        public ClearAttentionLedsControl(Card041 routerCard, int cardNumber)
        {
            this.routerCard = routerCard;
            this.controller = new ClearAttentionLedsParameterController("ClearAttentionLeds", AssignerRegularity.Mediocre, cardNumber, 0);
            this.AttachToParameter();
            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(this.controller.GenericFunction as BoolGenericFunction);
        }

        public IControlsParameter<bool> ControlsParameter
        {
            get
            {
                return this.controller;
            }
        }

        private void AttachToParameter()
        {
            Parameter parameter = this.routerCard.AttentionClearAll.NetParameter;
            // When the card has no network parameter, the controller is still created and
            // registered globally; it just stays unattached.
            if (parameter != null)
            {
                parameter.Attach((IMapsToParameter)this.ControlsParameter, ControlLevel.Basic);
            }
        }

        private readonly Card041 routerCard;

        private readonly ClearAttentionLedsParameterController controller;
    }
}
