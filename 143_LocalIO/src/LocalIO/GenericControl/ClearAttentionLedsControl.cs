/*
 * Links the router card's clear-all-attention parameter to a bool controller for this card, and
 * registers that controller's function with the global clear-all-attention-LEDs function, all in
 * the constructor.
 */
using PRIRORA.SolraLor.Parameters;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.GenericFunctionLib;

namespace LocalIO.GenericControl
{
    sealed class ClearAttentionLedsControl
    {
        public ClearAttentionLedsControl(PRIRORA.RouterCard.Card041 routerCard, int cardNumber)
        {
            this.routerCard = routerCard;
            this.controller = new ClearAttentionLedsParameterController("ClearAttentionLeds", PRIRORA.NetworkTypes.AssignerRegularity.PerInternalIO, cardNumber, 0);

            // Runs after controller is assigned, since AttachParameter reads it through
            // Controller.
            AttachParameter();

            // The as cast yields null rather than throwing when GenericFunction is not a
            // BoolGenericFunction.
            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction((this.controller.GenericFunction as BoolGenericFunction));
        }

		public IControlsParameter<bool> Controller
        {
            get { return controller; }
        }

        private void AttachParameter()
        {
            PRIRORA.SolraLor.Parameters.Parameter parameter = routerCard.AttentionClearAll.NetParameter;
            // When the card exposes no network parameter, nothing is attached.
            if (parameter != null)
            {
                parameter.Attach((IMapsToParameter)this.Controller, PRIRORA.SolraLor.Permissions.ControlLevel.Control);
            }
        }

		private readonly PRIRORA.RouterCard.Card041 routerCard;
		private readonly ClearAttentionLedsParameterController controller;
    }
}
