/*
 * Ties a boolean "ClearAttentionLeds" controller for one card to the card's clear-all attention
 * LED network parameter, when that parameter exists. It also registers the controller's generic
 * function with the global clear-all function.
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
    /// <summary>
    /// Manages the clearing of all of the attention LEDs.
    /// </summary>
    internal sealed class AttentionLedsControl
    {
        private readonly Card041 card;
        private readonly ClearAttentionLedsParameterController controller;

        public AttentionLedsControl(Card041 card, int cardNumber)
        {
            this.card = card;
            this.controller = new ClearAttentionLedsParameterController("ClearAttentionLeds", AssignerRegularity.Project, cardNumber, 0);
            // Must follow the controller assignment, because ClearAttentionLeds returns that
            // field.
            AttachParameter();
            // The "as" cast gives null if the generic function is not a BoolGenericFunction.
            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(
               (controller.GenericFunction as BoolGenericFunction));
        }

        public IControlsParameter<bool> ClearAttentionLeds
        {
            get { return controller; }
        }

        private void AttachParameter()
        {
            var parameter = card.AttentionClearAll.NetParameter;
            // With no network parameter nothing is attached, but the global registration above
            // still happens.
            if (parameter != null)
                parameter.Attach(ClearAttentionLeds, ControlLevel.Install);
        }
    }
}
