/*
 * Creates a clear attention LEDs parameter controller for one router card and attaches it to the
 * card's attention clear-all device parameter. It then registers the controller's generic function
 * with the global clear-all function, so a global clear also reaches this card.
 */
namespace
LocalIO.GenericControl
{
    using PRIRORA.GenericFunctionLib;

    using PRIRORA.IODevice;
    using PRIRORA.IODevice.GenericControl;
    using PRIRORA.IODevice.Parameter;

    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.SolraLor.Permissions;

    using PRIRORA.NetworkTypes;
    using PRIRORA.RouterCard;

    /// <summary>
    /// Links the clear attention LEDs control with a router card.
    /// </summary>
    internal sealed class
    ClearAttentionLedsBinder
    {
        /// <summary>
        /// Creates the clear attention LEDs control and registers it.
        /// </summary>
        /// <param name="card">Router card whose attention LEDs are cleared.</param>
        /// <param name="cardNumber">Card number.</param>
        public ClearAttentionLedsBinder
        (
            Card041 card,
            int cardNumber
        )
        {
            this.card = card;
            controller = new ClearAttentionLedsParameterController
            (
                "ClearAttentionLeds",
                AssignerRegularity.Regular,
                cardNumber,
                0
            );

            AttachToAttentionClearAll();

            // If the controller's generic function is not a BoolGenericFunction, the as-cast
            // yields null and that null is what gets registered.
            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction
            (
                controller.GenericFunction as BoolGenericFunction
            );
        }

        private readonly Card041 card;

        private readonly ClearAttentionLedsParameterController
        controller;

        public
        IControlsParameter<bool>
        BuildAssistant =>
            controller;

        private
        void
        AttachToAttentionClearAll()
        {
            // The direct cast throws InvalidCastException if the card's AttentionClearAll is not a
            // DeviceParameter, which would abort the constructor before registration.
            var attentionClearAll =
                (DeviceParameter)card.AttentionClearAll;

            var netParameter = attentionClearAll.NetParameter;

            // Without a network parameter the attach is skipped silently, but the global
            // registration in the constructor still happens.
            netParameter?.Attach(BuildAssistant, ControlLevel.Simple);
        }
    }
}
