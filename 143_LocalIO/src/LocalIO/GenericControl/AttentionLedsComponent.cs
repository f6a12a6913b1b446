/*
 * Builds a clear-attention-LEDs controller for one card, binds it to the card's clear-all network
 * parameter when that parameter exists, and then registers the controller's generic function with
 * the global clear-all-attention-LEDs function. Attaching happens before registering, and
 * registering happens whether or not a parameter was found.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Component class to attach a clear attention LEDs controller to the card's clear-all parameter and register it with the global clear attention LEDs function.
    /// </summary>
    internal sealed class AttentionLedsComponent
    {
        private readonly Card041 card;
        private readonly ClearAttentionLedsParameterController controller;

        public AttentionLedsComponent(Card041 card, int cardNumber)
        {
            this.card = card;
            this.controller = new ClearAttentionLedsParameterController("ClearAttentionLeds", AssignerRegularity.Gpio, cardNumber, 0);

            AttachToClearAllParameter();

            // The as cast yields null when the controller's function is not a BoolGenericFunction,
            // and that null is what gets passed to the registration.
            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(this.controller.GenericFunction as BoolGenericFunction);
        }

        public IControlsParameter<bool> Controller
        {
            get
            {
                return controller;
            }
        }

        private void AttachToClearAllParameter()
        {
            Parameter param = card.AttentionClearAll.NetParameter;
            // A card with no network parameter for clear-all is skipped silently, with no error.
            if (param != null)
            {
                // The controller is attached at AppUser control level through the public
                // Controller property, which returns the same controller instance.
                param.Attach(Controller, ControlLevel.AppUser);
            }
        }
    }
}
